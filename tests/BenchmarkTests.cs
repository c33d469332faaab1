using System.Text;
using VelraRa.Core.Benchmarks;

namespace VelraRa.Tests;

public class BenchmarkTests
{
    /// <summary>
    /// Each row is written Count times, so one tuple stands for that many frames of one process.
    /// </summary>
    private static string Csv(string header, params (string App, int Pid, double Ms, int Count)[] rows)
    {
        var sb = new StringBuilder(header + "\r\n");
        foreach (var (app, pid, ms, count) in rows)
            for (var i = 0; i < count; i++) sb.Append($"{app},{pid},{ms}\r\n");
        return sb.ToString();
    }

    [Fact]
    public async Task RecordingIsAnalysedStoredAndComparedWithTheLastRun()
    {
        // Needs a PresentMon tool in the test output folder. The ranges are wide because a
        // one-second live recording varies.
        var recorder = new PresentMonRecorder(Path.Combine(AppContext.BaseDirectory, "PresentMon"));
        var analysis = FrameAnalyzer.Analyze(await recorder.RecordAsync(1, 0, CancellationToken.None))!;
        Assert.Equal("PresentMon", analysis.Game);
        Assert.InRange(analysis.AvgFps, 20, 70);
        Assert.InRange(analysis.Frames, 30, 70);

        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "benchmarks.json");
        // The earlier run has half the FPS, so the comparison reads "+100%".
        var earlier = new BenchmarkResult(DateTime.Now.AddDays(-1), "PresentMon", 1, analysis.AvgFps / 2, 10, 30, 0);
        new BenchmarkStore(path).Add(earlier);
        var result = new BenchmarkResult(DateTime.Now, analysis.Game, 1, analysis.AvgFps, analysis.Low1Fps, analysis.Frames, 3);
        var store = new BenchmarkStore(path);
        store.Add(result);

        // Fresh stores over the same file see both runs, so Add writes to disk each time.
        Assert.Equal(earlier, new BenchmarkStore(path).PreviousRun(result));
        Assert.Equal("+100%", BenchmarkCompare.Describe(earlier.AvgFps, result.AvgFps));
        Assert.Equal(2, new BenchmarkStore(path).All.Count);
    }

    [Fact]
    public async Task RecorderThatWritesMuchToItsOutputStillFinishes()
    {
        // More than a pipe holds, before the CSV is written: an unread output would stall it.
        var tool = Path.Combine(Directory.CreateTempSubdirectory().FullName, "PresentMon");
        File.WriteAllText(tool, """
            #!/usr/bin/env python3
            import sys
            sys.stdout.write("status line\n" * 20000)
            open(sys.argv[sys.argv.index("--output_file") + 1], "w").write("Application,ProcessID,msBetweenPresents\n")
            """);
        // SetUnixFileMode throws on Windows, so this test only runs on Unix-like systems.
        File.SetUnixFileMode(tool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // The time limit makes a stalled recorder fail the test instead of hanging it.
        using var limit = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        Assert.StartsWith("Application,", await new PresentMonRecorder(tool).RecordAsync(1, 0, limit.Token));
    }

    [Fact]
    public async Task MissingRecorderSaysSo()
    {
        var e = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            new PresentMonRecorder("/nowhere/PresentMon.exe").RecordAsync(1, 0, CancellationToken.None));
        Assert.Equal("VelraRa's benchmark tool is missing. Reinstall VelraRa.", e.Message);
    }

    [Fact]
    public void AnalyzerPicksTheBusiestGameAndMeasuresIt()
    {
        // 99 frames at 10 ms and one at 50 ms: 100 frames in 1040 ms, the slowest 1% is the 50 ms one.
        var csv = Csv("Application,ProcessID,FrameTime",
            ("dwm.exe", 1, 5, 500), ("game.exe", 2, 10, 99), ("game.exe", 2, 50, 1), ("other.exe", 3, 8, 60), ("game.exe", 2, 9000, 5));
        // The five 9000 ms frames are left out (100 frames, not 105). dwm.exe is passed over
        // though it has the most frames. "FrameTime" is accepted as the column name.
        var a = FrameAnalyzer.Analyze(csv)!;
        Assert.Equal(("game", 100), (a.Game, a.Frames));
        // 1000 ms × 100 frames / 1040 ms ≈ 96.15 FPS.
        Assert.Equal(1000.0 * 100 / 1040, a.AvgFps, 6);
        // The slowest 1% is the single 50 ms frame: 1000 / 50 = 20 FPS.
        Assert.Equal(20, a.Low1Fps, 6);

        // A known exe is matched regardless of case and shown under its game name.
        Assert.Equal("Counter-Strike 2", FrameAnalyzer.Analyze(Csv("Application,ProcessID,msBetweenPresents", ("cs2.EXE", 4, 16, 30)))!.Game);
        // 29 frames are too few while 30 are enough. explorer.exe never counts, and without a
        // frame-time column there is no result.
        Assert.Null(FrameAnalyzer.Analyze(Csv("Application,ProcessID,msBetweenPresents", ("game.exe", 2, 16, 29))));
        Assert.Null(FrameAnalyzer.Analyze(Csv("Application,ProcessID,msBetweenPresents", ("explorer.exe", 2, 16, 100))));
        Assert.Null(FrameAnalyzer.Analyze(Csv("Application,ProcessID,Other", ("game.exe", 2, 16, 100))));
    }

    /// <summary>
    /// A change of +2% or -2.5% reads as "about the same", while ±10% is shown. A zero "before"
    /// gives "about the same" instead of a division by zero.
    /// </summary>
    [Theory]
    [InlineData(100, 102, "about the same")]
    [InlineData(100, 97.5, "about the same")]
    [InlineData(100, 110, "+10%")]
    [InlineData(100, 90, "-10%")]
    [InlineData(0, 90, "about the same")]
    public void CompareHasANoiseBand(double before, double after, string text) =>
        Assert.Equal(text, BenchmarkCompare.Describe(before, after));
}
