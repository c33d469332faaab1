namespace VelraRa.Core.Boost;

/// <summary>A running process as seen by the process collector.</summary>
public record RunningProcess(int Id, string Name, string? Path, bool HasWindow);

/// <summary>An app we closed, remembered so we can put it back.</summary>
public record ClosedApp(string Name, int Processes, string? RelaunchPath);

/// <summary>
/// Outcome of one boost run. Closed and PausedServices drive the summary; LeftOpen is carried for
/// display, and Failed changes Summary only when nothing was closed or paused.
/// </summary>
public record BoostResult(
    IReadOnlyList<ClosedApp> Closed,
    IReadOnlyList<string> PausedServices,
    IReadOnlyList<string> LeftOpen,
    IReadOnlyList<string> Failed)
{
    /// <summary>
    /// Counts processes, not apps: two apps with 3 and 1 processes give 4.
    /// </summary>
    public int ProcessCount => Closed.Sum(c => c.Processes);

    /// <summary>Process counts measured around the boost, so people can see it actually did something.</summary>
    public int? ProcessesBefore { get; init; }
    /// <summary>
    /// Both counts are optional; CountLine shows only when both were measured.
    /// </summary>
    public int? ProcessesAfter { get; init; }

    /// <summary>
    /// Null unless both counts exist, so the UI can skip the line entirely rather than show a
    /// half-known figure.
    /// </summary>
    public string? CountLine => ProcessesBefore is { } before && ProcessesAfter is { } after
        ? $"Processes running: {before} → {after}"
        : null;

    public string Summary
    {
        get
        {
            // The "already clear" message is used only when nothing was closed, paused or failed;
            // failures alone say that nothing was closed.
            if (Closed.Count == 0 && PausedServices.Count == 0)
                return Failed.Count == 0 ? "Nothing to close: your PC is already clear" : "Nothing was closed";
            var parts = new List<string>();
            // Pluralises apps with S() and processes with "es" separately. For example, 2 apps
            // with 5 processes gives "Closed 2 background apps (5 processes)".
            if (Closed.Count > 0) parts.Add($"Closed {Closed.Count} background app{S(Closed.Count)} ({ProcessCount} process{(ProcessCount == 1 ? "" : "es")})");
            // Lower-cased when it follows the closed-apps part so the joined sentence reads
            // naturally, e.g. "Closed 1 background app (2 processes) and paused 3 services".
            if (PausedServices.Count > 0) parts.Add($"{(Closed.Count > 0 ? "paused" : "Paused")} {PausedServices.Count} service{S(PausedServices.Count)}");
            return string.Join(" and ", parts) + " · may help smoothness";
        }
    }

    static string S(int n) => n == 1 ? "" : "s"; // "1 service" / "3 services"
}
