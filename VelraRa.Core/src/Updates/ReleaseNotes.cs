using System.Text.RegularExpressions;

namespace VelraRa.Core.Updates;

/// <summary>
/// Release-note text for the update panel. GitHub serves release bodies as
/// markdown; the panel is a plain-text frame, so the markdown is flattened into readable
/// lines instead of rendered.
/// </summary>
public static class ReleaseNotes
{
    public static string ToPlainText(string markdown)
    {
        // Empty or whitespace notes still give the panel a sentence to show.
        if (string.IsNullOrWhiteSpace(markdown)) return "Improvements and fixes.";
        var lines = markdown
            .Replace("\r\n", "\n")
            .Trim()
            .Split('\n')
            .Select(line =>
            {
                // Only leading hashes are removed, so "## Fixes" becomes "Fixes" while a "#"
                // inside a line stays.
                line = Regex.Replace(line, @"^\s*#{1,6}\s*", "");      // ## Heading → Heading
                line = Regex.Replace(line, @"^\s*[-*+]\s+", "• ");     // - bullet → • bullet
                // Bold and code markers are removed outright, which also strips them where they
                // were meant literally, such as "a__b" becoming "ab".
                return line.Replace("**", "").Replace("__", "").Replace("`", "").TrimEnd();
            });
        return string.Join('\n', lines);
    }
}
