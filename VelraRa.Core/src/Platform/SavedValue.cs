using System.Globalization;
using Microsoft.Win32;

namespace VelraRa.Core.Platform;

/// <summary>
/// A registry value as read, in a form that survives a round trip through backup.json: numbers
/// as decimal text, a multi-string joined by '\0', binary as base64, strings as they are.
/// </summary>
public record SavedValue(bool Existed, RegistryValueKind Kind, string Text)
{
    public static SavedValue Missing { get; } = new(false, RegistryValueKind.Unknown, "");

    public static SavedValue From(object value, RegistryValueKind kind) => new(true, kind, kind switch
    {
        RegistryValueKind.DWord or RegistryValueKind.QWord => Convert.ToString(value, CultureInfo.InvariantCulture)!,
        RegistryValueKind.MultiString => string.Join('\0', (string[])value),
        RegistryValueKind.Binary => Convert.ToBase64String((byte[])value),
        _ => value.ToString() ?? "",
    });

    /// <summary>The value in the type IRegistry.Write takes for its kind.</summary>
    public object ToValue() => Kind switch
    {
        RegistryValueKind.DWord => int.Parse(Text, CultureInfo.InvariantCulture),
        RegistryValueKind.QWord => long.Parse(Text, CultureInfo.InvariantCulture),
        RegistryValueKind.MultiString => Text.Length == 0 ? Array.Empty<string>() : Text.Split('\0'),
        RegistryValueKind.Binary => Convert.FromBase64String(Text),
        _ => Text,
    };
}
