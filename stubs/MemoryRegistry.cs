// Stand-in for the Windows registry (WinRegistry), for the tests: values kept in memory.
using Microsoft.Win32;
using VelraRa.Core.Platform;

namespace VelraRa.Stubs;

public class MemoryRegistry : IRegistry
{
    private readonly Dictionary<string, Dictionary<string, (object Value, RegistryValueKind Kind)>> _keys =
        new(StringComparer.OrdinalIgnoreCase);

    public SavedValue Read(string path, string name) =>
        _keys.TryGetValue(path, out var values) && values.TryGetValue(name, out var v)
            ? SavedValue.From(v.Value, v.Kind)
            : SavedValue.Missing;

    public void Write(string path, string name, object value, RegistryValueKind kind)
    {
        // As the registry does, a value whose type does not fit its kind is refused.
        var fits = kind switch
        {
            RegistryValueKind.DWord => value is int,
            RegistryValueKind.QWord => value is long,
            RegistryValueKind.String or RegistryValueKind.ExpandString => value is string,
            RegistryValueKind.MultiString => value is string[],
            RegistryValueKind.Binary => value is byte[],
            _ => false,
        };
        if (!fits) throw new ArgumentException($"A {value.GetType().Name} can't be stored as {kind}.");
        if (!_keys.TryGetValue(path, out var values))
            _keys[path] = values = new(StringComparer.OrdinalIgnoreCase);
        values[name] = (value, kind);
    }

    public void Delete(string path, string name)
    {
        if (_keys.TryGetValue(path, out var values)) values.Remove(name);
    }

    public IReadOnlyList<string> SubKeys(string path) =>
        [.. _keys.Keys.Where(k => k.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase))
            .Select(k => k[(path.Length + 1)..].Split('\\')[0])
            .Distinct(StringComparer.OrdinalIgnoreCase)];
}
