using VelraRa.Core.Hardware;

namespace VelraRa.Core.Tweaks;

/// <summary>
/// Returns row Ids rather than rows, so the GUI ticks by Id. Duplicate Ids in the catalogue
/// collapse into one entry.
/// </summary>
public static class TweakPicker
{
    /// <summary>
    /// Which catalog rows are pre-ticked for a PC: recommended rows on the General
    /// tab or on the PC's own tier tab, whose goal matches the chosen one (the
    /// default goal matches every row). On a laptop, rows marked SkipOnLaptop are
    /// left out.
    /// </summary>
    public static IReadOnlySet<string> Recommended(
        IEnumerable<Tweak> tweaks, Tier tier, Goal goal, bool isLaptop) =>
        tweaks
            .Where(t => t.Recommended
                && (t.Tab == TweakTab.General || IsTierTab(t.Tab, tier))
                && (goal == default || t.Goal == goal)
                && !(isLaptop && t.SkipOnLaptop))
            .Select(t => t.Id)
            .ToHashSet();

    /// <summary>
    /// Rows on the level tabs other than the PC's own tier.
    /// </summary>
    public static IReadOnlyList<Tweak> OtherTier(IEnumerable<Tweak> tweaks, Tier tier) =>
        [.. tweaks.Where(t => t.Tab is TweakTab.Low or TweakTab.Mid or TweakTab.High
            && !IsTierTab(t.Tab, tier))];

    // TweakTab.Low/Mid/High and Tier.Low/Mid/High share the same names.
    private static bool IsTierTab(TweakTab tab, Tier tier) => tab.ToString() == tier.ToString();
}
