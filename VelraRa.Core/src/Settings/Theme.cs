namespace VelraRa.Core.Settings;

/// <summary>One color theme.</summary>
public record Theme(string Id, string Name, string Accent, string Accent2);

/// <summary>The six themes, in the Theme page's order. Default is the Neon one.</summary>
public static class ThemeCatalog
{
    /// <summary>
    /// Order is the Theme page's order, and index 0 is the default, so the Neon entry must stay
    /// first.
    /// </summary>
    public static IReadOnlyList<Theme> All { get; } =
    [
        new("neon", "Neon", "#8B5CF6", "#22D3EE"),
        new("cyan", "Cyan", "#06B6D4", "#3B82F6"),
        new("crimson", "Crimson", "#F43F5E", "#FB923C"),
        new("emerald", "Emerald", "#10B981", "#84CC16"),
        new("sunset", "Sunset", "#F97316", "#EC4899"),
        new("ice", "Ice", "#38BDF8", "#A5B4FC"),
    ];

    public static Theme Default => All[0];
    /// <summary>
    /// An unknown, renamed or null-free missing id falls back to the default theme rather than
    /// failing.
    /// </summary>
    public static Theme Find(string id) => All.FirstOrDefault(t => t.Id == id) ?? Default;
}
