/*
 * Registry access by key path and value name: read, typed write, delete, and subkey listing.
 */
using Microsoft.Win32;

namespace VelraRa.Core.Platform;

public interface IRegistry
{
    SavedValue Read(string path, string name);
    void Write(string path, string name, object value, RegistryValueKind kind);
    void Delete(string path, string name);
    IReadOnlyList<string> SubKeys(string path);
}
