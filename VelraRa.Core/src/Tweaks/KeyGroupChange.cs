using Microsoft.Win32;
using VelraRa.Core.Platform;

namespace VelraRa.Core.Tweaks;

public record GroupValue(string Name, object? Value, RegistryValueKind Kind);

/// <summary>
/// Writes a set of values onto every subkey of a group's parent. A value with
/// Value == null is a DELETE.
/// </summary>
public record KeyGroupChange(KeyGroup Group, IReadOnlyList<GroupValue> Values) : TweakAction;

/// <summary>
/// Which registry subkeys a KeyGroupChange acts on. Device keys are numbered
/// 0000..NNNN under the class GUID; only ADAPTERS count (those carrying a
/// Characteristics value with the bit 0x4), which filters out other entries.
/// </summary>
public static class KeyGroups
{
    /// <summary>
    /// Both parents are HKLM paths, so reads and writes need machine-wide registry access. An
    /// unlisted group throws rather than returning an empty path.
    /// </summary>
    public static string ParentOf(KeyGroup g) => g switch
    {
        KeyGroup.ConnectedInterfaces => @"HKLM\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces",
        KeyGroup.PhysicalAdapters    => @"HKLM\SYSTEM\CurrentControlSet\Control\Class\{4d36e972-e325-11ce-bfc1-08002be10318}",
        _ => throw new ArgumentOutOfRangeException(nameof(g)),
    };

    /// Lists the full subkey paths a group acts on.
    public static IReadOnlyList<string> Find(KeyGroup g, IRegistry reg)
    {
        // Subkey names are joined onto the parent with one backslash, which is the path form that
        // IsInside accepts.
        var parent = ParentOf(g);
        // int.Parse throws if Characteristics is not decimal text, so one malformed device entry
        // fails the whole Find call.
        return [.. reg.SubKeys(parent)
            .Select(s => parent + "\\" + s)
            .Where(path => g switch
            {
                KeyGroup.ConnectedInterfaces => HasAddress(reg, path),
                KeyGroup.PhysicalAdapters => path[(parent.Length + 1)..].All(char.IsDigit) &&   // device entries only, not "Properties"
                    (reg.Read(path, "Characteristics") is { Existed: true } c && (int.Parse(c.Text) & 0x4) != 0),
                _ => false,
            })];
    }

    // "Connected" is HOW it is decided, not what the feature is called: Tcpip
    // Parameters\Interfaces holds every binding ever installed, and the loopback
    // and virtual bindings never acquire an address.
    private static bool HasAddress(IRegistry reg, string path)
    {
        // Check the ACTUAL value, not whether the key is non-empty.
        var dhcp = reg.Read(path, "DhcpIPAddress");
        // A DHCP lease alone counts as an address. The all-zero address is what an unbound lease
        // reads as, so it does not count.
        if (dhcp.Existed && !string.IsNullOrWhiteSpace(dhcp.Text) && dhcp.Text != "0.0.0.0")
            return true;
        var ip = reg.Read(path, "IPAddress");
        return ip.Existed && ip.Text.Split('\0').Any(s => !string.IsNullOrWhiteSpace(s) && s != "0.0.0.0");
    }

    /// True if a full registry path is a direct subkey of the group's parent.
    public static bool IsInside(KeyGroup g, string path)
    {
        // The trailing backslash stops a sibling key that merely shares the parent's prefix from
        // matching.
        var parent = ParentOf(g) + "\\";
        return path.StartsWith(parent, StringComparison.OrdinalIgnoreCase) &&
               !path[parent.Length..].Contains('\\') &&
               path.Length > parent.Length; // a subkey, not the parent itself
    }
}
