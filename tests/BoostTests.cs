using VelraRa.Core.Boost;
using VelraRa.Core.Platform;
using VelraRa.Stubs;

namespace VelraRa.Tests;

public sealed class BoostTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly MemoryProcesses _processes = new();
    private readonly MemoryServices _services = new();
    private readonly BoostStore _store;

    public BoostTests() => _store = new BoostStore(Path.Combine(_dir, "boost.json"));

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Ids follow the list count, and the default path is what a relaunch starts again.
    /// </summary>
    private void Running(string name, bool window = false, string? path = null) =>
        _processes.Running.Add(new RunningProcess(_processes.Running.Count + 1, name, path ?? $@"C:\Apps\{name}.exe", window));

    /// <summary>
    /// Services start as Manual and not delayed.
    /// </summary>
    private void Service(string name, bool running = true) =>
        _services.Services[name] = new ServiceState(StartMode.Manual, false, running);

    private GameBoost Boost(IReadOnlyList<BoostApp> apps, IReadOnlyList<BoostService> services) =>
        new(_processes, _services, _store, apps, services);

    [Fact]
    public void BoostClosesAppsPausesServicesAndRestorePutsThemBack()
    {
        // The catalog's Dropbox entry covers both Dropbox and DropboxUpdate. notepad is in no
        // entry, so it stays.
        Running("Dropbox"); Running("DropboxUpdate"); Running("Helper"); Running("notepad");
        Service("WSearch");
        var apps = new[] { BoostCatalog.Apps.Single(a => a.Name == "Dropbox"), new BoostApp("Helper app", ["Helper"], Relaunch: true) };
        var boost = Boost(apps, [BoostCatalog.Services.Single(s => s.ServiceName == "WSearch")]);

        var result = boost.Run();
        Assert.Equal(["notepad"], _processes.Running.Select(p => p.Name));
        Assert.False(_services.Get("WSearch")!.Running);
        Assert.Equal(["Search indexing"], result.PausedServices);
        // Four processes before, one after.
        Assert.Equal("Processes running: 4 → 1", result.CountLine);
        Assert.True(Boost([], []).IsActive);   // kept on disk for the next start

        // Restore on a new instance works only from what the store saved. Only the app marked
        // Relaunch shows up in Reopened.
        var restore = Boost([], []).Restore();
        Assert.Equal(["Search indexing"], restore.Restarted);
        Assert.Equal(["Helper app"], restore.Reopened);
        Assert.True(_services.Get("WSearch")!.Running);
        Assert.Contains(_processes.Running, p => p.Path == @"C:\Apps\Helper.exe");
        // The first instance also reads the store, so it sees the boost as ended.
        Assert.False(boost.IsActive);
    }

    [Fact]
    public void BoostLeavesWhatItMustAndReportsWhatFailed()
    {
        // Widgets has a window and is left open. steam stays running in both runs though its entry
        // is not Deep, and Cortana is Deep only.
        Running("Widgets", window: true); Running("steam"); Running("Cortana");
        // Audiosrv must stay running. DPS is already stopped, so it is not reported as paused.
        // WerSvc refuses to stop, and the per-user CDPUserSvc is matched by its prefix.
        Service("Audiosrv"); Service("DiagTrack"); Service("WerSvc"); Service("CDPUserSvc_1a2b"); Service("DPS", running: false);
        _services.Unstoppable.Add("WerSvc");
        var apps = new[]
        {
            BoostCatalog.Apps.Single(a => a.Name == "Widgets"),
            new BoostApp("Launcher", ["steam"]),
            new BoostApp("Cortana", ["Cortana"], Deep: true),
        };
        var services = new[]
        {
            new BoostService("Audio", "Audiosrv"), new BoostService("Usage data", "DiagTrack"),
            new BoostService("Error reporting", "WerSvc"), new BoostService("Problem diagnostics", "DPS"),
            new BoostService("Nearby sharing", "CDPUserSvc", Deep: true, PerUser: true),
        };

        var light = Boost(apps, services).Run();
        Assert.Equal(["Widgets"], light.LeftOpen);
        Assert.Empty(light.Closed);
        Assert.Equal(["Usage data"], light.PausedServices);
        Assert.Equal(["Error reporting"], light.Failed);
        Assert.True(_services.Get("Audiosrv")!.Running);
        Assert.Contains(_store.Load()!.Services, s => s.ServiceName == "WerSvc");   // recorded before the stop

        // The deep run reports only what it newly did. DiagTrack was already paused, so it is not
        // listed again.
        var deep = Boost(apps, services).Run(deep: true);
        Assert.Equal(["Cortana"], deep.Closed.Select(c => c.Name));
        Assert.Equal(["Nearby sharing"], deep.PausedServices);
        Assert.False(_services.Get("CDPUserSvc_1a2b")!.Running);
        Assert.Contains(_processes.Running, p => p.Name == "steam");
    }

    [Fact]
    public void SummaryWording()
    {
        // Each number is the process count of one closed app.
        BoostResult Result(int[] processes, int services) => new(
            [.. processes.Select((n, i) => new ClosedApp($"app{i}", n, null))],
            [.. Enumerable.Range(0, services).Select(i => $"svc{i}")], [], []);

        Assert.Equal("Nothing to close: your PC is already clear", Result([], 0).Summary);
        // Anything failed changes the wording, even when nothing was closed.
        Assert.Equal("Nothing was closed", (Result([], 0) with { Failed = ["Discord"] }).Summary);
        Assert.Equal("Closed 1 background app (1 process) · may help smoothness", Result([1], 0).Summary);
        Assert.Equal("Closed 2 background apps (5 processes) and paused 3 services · may help smoothness", Result([3, 2], 3).Summary);
        Assert.Equal("Paused 1 service · may help smoothness", Result([], 1).Summary);
        // A result made without process counts has no count line.
        Assert.Null(Result([1], 0).CountLine);
    }
}
