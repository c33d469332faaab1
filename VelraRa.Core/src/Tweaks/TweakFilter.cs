namespace VelraRa.Core.Tweaks;

/// <summary>
/// The GUI's search and tab filter over the catalog. Pure, so the window only
/// wires it to text changes and tab clicks.
/// </summary>
public static class TweakFilter
{
    /// <summary>
    /// The tabs the tweaks page shows: General and the hardware level tabs.
    /// </summary>
    public static readonly IReadOnlySet<TweakTab> TweaksPageTabs =
        new HashSet<TweakTab> { TweakTab.General, TweakTab.Low, TweakTab.Mid, TweakTab.High };

    /// <summary>
    /// Rows matching a tab and/or a free-text search. Search is a substring
    /// match on the row's wording (Name, Effect) — deliberately not the action
    /// text, so a search term means what the user reads and nothing else.
    /// </summary>
    public static IReadOnlyList<Tweak> Apply(
        IEnumerable<Tweak> tweaks, string search, TweakTab? tab)
        => [.. tweaks
            .Where(t => tab is not { } wanted || t.Tab == wanted)
            .Where(t => string.IsNullOrWhiteSpace(search)
                || t.Name.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)
                || t.Effect.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))];

    /// <summary>
    /// Search restricted to a set of tabs — how the tweaks page scopes itself.
    /// </summary>
    public static IReadOnlyList<Tweak> ApplyTabs(
        IEnumerable<Tweak> tweaks, string search, IReadOnlySet<TweakTab> tabs)
        => Apply(tweaks.Where(t => tabs.Contains(t.Tab)), search, null);
}
