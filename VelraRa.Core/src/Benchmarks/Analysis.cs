/*
 * Reads a PresentMon CSV and reports average FPS and 1% lows for the process that presented the
 * most frames. It locates the columns by header name and groups frame times by application and
 * process id. Rows are dropped if they are short, unparsable, out of range, or from a listed
 * non-game process. The winning group needs at least 30 frames, and its exe name is mapped to a
 * display name.
 */
using System.Globalization;

namespace VelraRa.Core.Benchmarks;

// What one recording says.
public record Analysis(string Game, double AvgFps, double Low1Fps, int Frames);

public static class FrameAnalyzer
{
    // "FortniteClient-Win64-Shipping.exe" -> "Fortnite". Unknown names are shown without ".exe".
    public static string FriendlyName(string exe)
    {
        // The check is case-insensitive, so "CS2.EXE" becomes "CS2", which then matches the "cs2"
        // entry in Names.
        var s = exe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? exe[..^4] : exe;
        return Names.TryGetValue(s, out var n) ? n : s;
    }

    public static Analysis? Analyze(string csv)
    {
        // TrimEntries also strips a trailing '\r', so files with Windows line endings split
        // cleanly on '\n'.
        var lines = csv.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (lines.Length < 2) return null;

        var header = lines[0].Split(',');
        var iApp = Array.IndexOf(header, "Application");
        var iPid = Array.IndexOf(header, "ProcessID");
        var iMs  = Array.IndexOf(header, "msBetweenPresents");
        // An older-style FrameTime column is used only when msBetweenPresents is absent.
        if (iMs < 0) iMs = Array.IndexOf(header, "FrameTime");
        if (iApp < 0 || iPid < 0 || iMs < 0) return null;

        // Keying by both name and pid keeps two instances of the same exe as separate candidates.
        var byGame = new Dictionary<(string, string), List<double>>();
        foreach (var line in lines.Skip(1))
        {
            var c = line.Split(',');
            // A row too short to hold every needed column is skipped, not indexed out of range.
            if (c.Length <= Math.Max(iApp, Math.Max(iPid, iMs))) continue;
            if (NotGames.Contains(c[iApp])) continue;
            if (!double.TryParse(c[iMs], NumberStyles.Float, CultureInfo.InvariantCulture, out var ms)) continue;
            if (ms <= 0 || ms > 5000) continue;                       // alt-tab stalls, empty fields
            var key = (c[iApp], c[iPid]);
            if (!byGame.TryGetValue(key, out var list)) byGame[key] = list = [];
            list.Add(ms);
        }

        if (byGame.Count == 0) return null;

        // Among what's left, the one that presented the most is the game. Not the one named game.exe.
        var ((exe, _), times) = byGame.MaxBy(kv => kv.Value.Count);
        if (times.Count < 30) return null;                          // under half a second of data

        // Frames per second is frame count over total seconds. For example, 60 frames summing to
        // 1000 ms give 60 FPS.
        var avg = 1000.0 * times.Count / times.Sum();
        // With 1000 frames, the 10 slowest are used. With 40 frames, 0.4 rounds to 0, and Max
        // lifts it to 1.
        var bottom = Math.Max(1, (int)Math.Round(times.Count * 0.01)); // 1% lows = mean of the slowest 1%
        // Slowest means the largest frame times. If the slowest two are 20 and 30 ms, their mean
        // of 25 ms gives 40 FPS.
        var low1 = 1000.0 / times.OrderByDescending(t => t).Take(bottom).Average();

        return new Analysis(FriendlyName(exe), avg, low1, times.Count);
    }

    // Processes PresentMon shows under "Application" that aren't anything worth reporting.
    private static readonly HashSet<string> NotGames = new(StringComparer.OrdinalIgnoreCase)
    {
        "dwm.exe", "explorer.exe", "VelraRa.App.exe", "<unknown>", "<error>",
        "Discord.exe", "chrome.exe", "msedge.exe", "firefox.exe", "steamwebhelper.exe",
        "EpicGamesLauncher.exe", "RiotClientUx.exe", "obs64.exe",
        "ShellExperienceHost.exe", "SearchHost.exe", "StartMenuExperienceHost.exe",
        "TextInputHost.exe", "ApplicationFrameHost.exe",
    };

    /// <summary>
    /// The keys carry no ".exe" because FriendlyName strips it before the lookup.
    /// </summary>
    private static readonly Dictionary<string, string> Names = new(StringComparer.OrdinalIgnoreCase)
    {
        ["FortniteClient-Win64-Shipping"]   = "Fortnite",
        ["VALORANT-Win64-Shipping"]         = "Valorant",
        ["cs2"]                             = "Counter-Strike 2",
        ["r5apex"]                          = "Apex Legends",
        ["r5apex_dx12"]                     = "Apex Legends",
        ["cod"]                             = "Call of Duty",
        ["javaw"]                           = "Minecraft",
        ["Minecraft.Windows"]               = "Minecraft",
        ["RobloxPlayerBeta"]                = "Roblox",
        ["League of Legends"]               = "League of Legends",
    };
}
