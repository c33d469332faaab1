/*
 * Reads and edits semicolon-separated flag=value strings, matching entries by a case-insensitive
 * "flag=" prefix and skipping empty segments.
 */
using System;
using System.Linq;

namespace VelraRa.Core.Tweaks;

public static class ListFlag
{
    public static string Set(string list, string flag, string value)
    {
        // Drops every entry for flag and appends the new one at the end, so "a=1;b=2;" with a=3
        // gives "b=2;a=3;".
        var parts = (list ?? "")
            .Split(';', StringSplitOptions.RemoveEmptyEntries)
            .Where(p => !p.StartsWith(flag + "=", StringComparison.OrdinalIgnoreCase))
            .Append(flag + "=" + value);
        return string.Join(";", parts) + ";";
    }

    public static string? Get(string list, string flag)
    {
        var part = (list ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
            .FirstOrDefault(p => p.StartsWith(flag + "=", StringComparison.OrdinalIgnoreCase));
        // Null when absent; otherwise the first match's text after "flag=".
        return part?[(flag.Length + 1)..];
    }

    public static string Remove(string list, string flag)
    {
        var parts = (list ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
            .Where(p => !p.StartsWith(flag + "=", StringComparison.OrdinalIgnoreCase))
            .ToList();
        // An empty result stays "" rather than ";".
        return parts.Count == 0 ? "" : string.Join(";", parts) + ";";
    }
}
