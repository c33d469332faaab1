/*
 * Maps "HIVE\sub\key" paths onto the 64-bit registry view, where it reads, writes and deletes
 * named values and lists subkeys. Reads return SavedValue, so a value can be stored and written
 * back later. Every method goes through Split, which picks the hive from the text before the first
 * backslash.
 */
using Microsoft.Win32;

namespace VelraRa.Core.Platform;

/// <summary>
/// IRegistry over the Windows registry, 64-bit view. Paths start with HKLM / HKEY_LOCAL_MACHINE
/// or HKCU / HKEY_CURRENT_USER.
/// </summary>
public class WinRegistry : IRegistry
{
    public SavedValue Read(string path, string name)
    {
        // A missing key gives null here, and the method then returns SavedValue.Missing.
        using var key = Open(path, false);
        // Environment names are kept as written, so an ExpandString goes back unexpanded.
        return key?.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames) is { } value
            ? SavedValue.From(value, key.GetValueKind(name))
            : SavedValue.Missing;
    }

    public void Write(string path, string name, object value, RegistryValueKind kind)
    {
        var (hive, sub) = Split(path);
        // CreateSubKey creates any missing keys along the path, so a write works even where the
        // key does not exist yet.
        using var key = hive.CreateSubKey(sub, true);
        key.SetValue(name, value, kind);
    }

    public void Delete(string path, string name)
    {
        using var key = Open(path, true);
        // A missing key and a missing value are both silently ignored.
        key?.DeleteValue(name, throwOnMissingValue: false);
    }

    public IReadOnlyList<string> SubKeys(string path)
    {
        using var key = Open(path, false);
        // Returns an empty list when the key does not exist.
        return key?.GetSubKeyNames() ?? [];
    }

    private static RegistryKey? Open(string path, bool writable)
    {
        var (hive, sub) = Split(path);
        return hive.OpenSubKey(sub, writable);
    }

    /// <summary>
    /// For example, "HKCU\Software\X" gives CurrentUser with "Software\X", and "HKLM" alone gives
    /// LocalMachine with an empty subpath, meaning the hive root.
    /// </summary>
    private static (RegistryKey Hive, string Sub) Split(string path)
    {
        var slash = path.IndexOf('\\');
        var root = slash < 0 ? path : path[..slash];
        // Root names are matched without regard to case.
        var hive = root.ToUpperInvariant() switch
        {
            "HKLM" or "HKEY_LOCAL_MACHINE" => RegistryHive.LocalMachine,
            "HKCU" or "HKEY_CURRENT_USER" => RegistryHive.CurrentUser,
            _ => throw new ArgumentException($"Unknown registry root in {path}."),
        };
        return (RegistryKey.OpenBaseKey(hive, RegistryView.Registry64), slash < 0 ? "" : path[(slash + 1)..]);
    }
}
