using System.Text.Json;

namespace VelraRa.Core.Boost;

/// <summary>What a boost and its matching restore each did. A restore also reports what it
/// could not do: the SCM refused a start, or an app we remember is no longer installed.</summary>
public record RestoreResult(
    IReadOnlyList<string> Reopened, IReadOnlyList<string> Restarted, IReadOnlyList<string> Failed);

/// <summary>What a boost closed and paused, written to disk so a power cut or a killed process
/// cannot leave it running — or block a second boost throwing the first one's memory away.</summary>
public record BoostSession(List<ClosedApp> Apps, List<BoostService> Services);

public class BoostStore(string path)
{
    public static string DefaultPath => AppPaths.File("boost.json");

    public BoostSession? Load()
    {
        try { return File.Exists(path) ? JsonSerializer.Deserialize<BoostSession>(File.ReadAllText(path)) : null; }
        catch (JsonException) { return null; }
    }

    public void Save(BoostSession s)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(s));
    }

    public void Clear()
    {
        if (File.Exists(path)) File.Delete(path);
    }
}

/// <summary>
/// Closes the background apps that would otherwise take the
/// CPU while a game runs — Discord, a browser, a launcher, the updaters, a few pausable
/// background services — and puts them straight back afterwards.
///
/// Which apps and services to touch is BoostCatalog. Which processes may be closed is
/// BoostSafety, which does the same for a service. Everything closed is recorded, in `boost.json`, before
/// it is closed, so "Restore" — and the next start of the app if one went wrong — finds it.
/// </summary>
public class GameBoost(
    IProcesses processes, Platform.IServices services, BoostStore store,
    IReadOnlyList<BoostApp>? apps = null, IReadOnlyList<BoostService>? serviceList = null)
{
    private readonly IReadOnlyList<BoostApp> _apps = apps ?? BoostCatalog.Apps;
    private readonly IReadOnlyList<BoostService> _services = serviceList ?? BoostCatalog.Services;

    /// Settle time between closing the apps and counting the processes, so the count is after
    /// the apps are gone rather than mid-close. Zero (and normally zero) means no pause at all.
    public TimeSpan SettleTime { get; init; } = TimeSpan.Zero;

    /// True while a boost is in place, i.e. while there is something to restore.
    public bool IsActive
    {
        get
        {
            var s = store.Load();
            return s is not null && (s.Apps.Count > 0 || s.Services.Count > 0);
        }
    }

    public BoostResult Run(bool deep = false)
    {
        var s = store.Load() ?? new BoostSession(new List<ClosedApp>(), new List<BoostService>());
        var closedApps = new List<ClosedApp>();
        var pausedServices = new List<string>();
        var skippedVisible = new List<string>();
        var failed = new List<string>();

        var own = Environment.ProcessId;
        var before = processes.CountAll();
        var running = processes.List();   // without WMI

        foreach (var app in _apps.Where(a => deep || !a.Deep))
        {
            var names = app.Processes.Where(n => !BoostSafety.IsProtectedProcess(n))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            var procs = running.Where(p => p.Id != own && names.Contains(p.Name)).ToList();
            if (procs.Count == 0) continue;

            // Leave apps the user is actively using — their reason may be playing while gaming.
            if (procs.Any(p => p.HasWindow)) { skippedVisible.Add(app.Name); continue; }

            var relaunch = app.Relaunch
                ? procs.FirstOrDefault(p => p.Name.Equals(app.Processes[0], StringComparison.OrdinalIgnoreCase))?.Path ?? procs[0].Path
                : null;

            var killed = 0;
            var allKilled = true;
            foreach (var p in procs)
            {
                try { processes.Kill(p.Id); killed++; }
                catch (Exception ex) { allKilled = false; Log.Write($"boost: couldn't close {p.Name}: {ex.Message}"); }
            }
            if (!allKilled) failed.Add(app.Name);
            if (killed == 0) continue;

            var closed = new ClosedApp(app.Name, killed, relaunch);
            closedApps.Add(closed);
            if (!s.Apps.Any(a => a.Name == app.Name)) { s.Apps.Add(closed); store.Save(s); }
        }

        foreach (var svc in _services.Where(s => deep || !s.Deep))
        {
            IEnumerable<string> names;
            try { names = svc.PerUser ? services.Find(svc.ServiceName + "_") : [svc.ServiceName]; }
            catch { continue; }

            foreach (var name in names)
            {
                var target = svc with { ServiceName = name, PerUser = false }; // resolved real name, not glob
                if (BoostSafety.IsProtectedService(name) || s.Services.Any(e => e.ServiceName == name)) continue;
                Platform.ServiceState? state;
                try { state = services.Get(name); } catch { continue; }
                if (state is null || !state.Running) continue;

                s.Services.Add(target);
                store.Save(s);   // the service is recorded BEFORE it is stopped: if the stop
                                 // succeeds but the SCM does not answer quickly, the next run/restore
                                 // must still know it has to be started again.
                try { services.Stop(name); pausedServices.Add(target.Name); }
                catch (Exception ex) { failed.Add(target.Name); Log.Write($"boost: couldn't stop {name}: {ex.Message}"); }
            }
        }

        Log.Write($"boost: closed {closedApps.Count} apps ({closedApps.Sum(c => c.Processes)} processes), paused {pausedServices.Count} services");
        // The closing is asynchronous, so without a settle the processes could still be counted
        // while being torn down. Pause once (skipped when nothing was closed — nothing to
        // settle — or when disabled), then take the count.
        if (SettleTime > TimeSpan.Zero && closedApps.Count + pausedServices.Count > 0) Thread.Sleep(SettleTime);
        var after = processes.CountAll();
        return new(closedApps, pausedServices, skippedVisible, failed)
        { ProcessesBefore = before, ProcessesAfter = after };
    }

    public RestoreResult Restore()
    {
        var s = store.Load();
        if (s is null) return new([], [], []);
        var reopened = new List<string>();
        var restarted = new List<string>();
        var failed = new List<string>();

        foreach (var svc in s.Services)
        {
            try
            {
                var now = services.Get(svc.ServiceName);
                if (now is not null && !now.Running) { services.Start(svc.ServiceName); restarted.Add(svc.Name); }
            }
            catch (Exception ex)
            {
                failed.Add(svc.Name);
                Log.Write($"boost: couldn't start {svc.ServiceName}: {ex.Message}");
            }
        }

        var running = processes.List();
        foreach (var a in s.Apps.Where(a => a.RelaunchPath is not null))
        {
            var name = Path.GetFileNameWithoutExtension(a.RelaunchPath!);
            if (running.Any(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) continue;
            try { processes.Launch(a.RelaunchPath!); reopened.Add(a.Name); }
            catch (Exception ex)
            {
                failed.Add(a.Name);
                Log.Write($"boost: couldn't reopen {a.Name}: {ex.Message}");
            }
        }

        store.Clear();
        return new(reopened, restarted, failed);
    }
}

/// <summary>IProcesses over System.Diagnostics.Process — ProcessName + SessionId + WaitForExit instead of Win32_Process + Get-Process.</summary>
public class WinProcesses : IProcesses
{
    public IReadOnlyList<RunningProcess> List()
    {
        int mine;
        using (var self = System.Diagnostics.Process.GetCurrentProcess()) mine = self.SessionId;
        var list = new List<RunningProcess>();
        foreach (var p in System.Diagnostics.Process.GetProcesses())
        {
            using (p)
            {
                try
                {
                    // Only our own session: this leaves service-session processes (services.exe,
                    // svchost, csrss) untouched.
                    if (p.SessionId != mine) continue;
                    // The path is a rarer detail (it is only for the relaunch), and it can be
                    // unavailable — that must not lose the process itself.
                    string? path = null;
                    try { path = p.MainModule?.FileName; } catch { }
                    list.Add(new RunningProcess(p.Id, p.ProcessName, path, p.MainWindowHandle != IntPtr.Zero));
                }
                catch
                {
                    // A process can vanish between the enumeration and the question, and a
                    // protected one refuses to say what it is; it is skipped.
                }
            }
        }
        return list;
    }

    public int CountAll()
    {
        var all = System.Diagnostics.Process.GetProcesses();
        foreach (var p in all) p.Dispose();
        return all.Length;
    }

    public void Kill(int id)
    {
        using var p = System.Diagnostics.Process.GetProcessById(id);
        // Touch a process only if we know what it is; the same guard as for a service.
        if (BoostSafety.IsProtectedProcess(p.ProcessName))
            throw new InvalidOperationException("Protected process.");
        p.Kill();
        p.WaitForExit(3000);
    }

    // Launch through the user's shell, so the app comes back as the user would have opened it.
    public void Launch(string path)
    {
        var psi = new System.Diagnostics.ProcessStartInfo("explorer.exe", "\"" + path + "\"")
        { UseShellExecute = false };
        System.Diagnostics.Process.Start(psi)?.Dispose();
    }
}
