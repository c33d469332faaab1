using System.Text;

namespace VelraRa.Core;

/// <summary>
/// Builds the support bundle ("Export diagnostic report"): versions, license
/// state, backup contents, verification checks and a log tail — the things support needs to
/// reproduce a report from a stranger's machine. Never includes license keys (live or saved)
/// or the last-run summary (which carries license verdicts).
/// </summary>
public static class SupportReport
{
    public static string Build(
        string version,
        string windows,
        IEnumerable<string> dataFiles,
        string license,
        int appliedTweaks,
        IEnumerable<(string Label, bool Passed, string Detail)> checks,
        string logPath,
        IEnumerable<string> secrets)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"VelraRa {version} support report ({DateTime.Now:yyyy-MM-dd HH:mm})");
        sb.AppendLine($"Windows: {windows}");
        sb.AppendLine($"License: {license}");
        sb.AppendLine($"Tweaks applied: {appliedTweaks}");
        // An empty list prints "none" instead of a blank after the colon.
        sb.AppendLine($"Saved files: {string.Join(", ", dataFiles.DefaultIfEmpty("none"))}");
        foreach (var (label, passed, detail) in checks)
            sb.AppendLine($"{(passed ? "✓" : "✗")} {label}: {detail}");
        sb.AppendLine("Recent log:");
        try
        {
            // Only the last 25 lines are kept, so a large log still yields a short report.
            var log = File.Exists(logPath) ? File.ReadAllLines(logPath).TakeLast(25).ToList() : [];
            if (log.Count == 0) sb.AppendLine("(no log yet)");
            foreach (var line in log) sb.AppendLine(line);
        }
        catch (IOException) { sb.AppendLine("(log couldn't be read)"); }

        // Scrub anything key-shaped that reached the log (exception text, paths).
        var text = sb.ToString();
        // Secrets shorter than 6 characters are skipped, because replacing them case-insensitively
        // could hide ordinary words or numbers across the report.
        foreach (var secret in secrets.Where(s => !string.IsNullOrWhiteSpace(s) && s.Length >= 6))
            text = text.Replace(secret, "[hidden]", StringComparison.OrdinalIgnoreCase);
        return text;
    }
}
