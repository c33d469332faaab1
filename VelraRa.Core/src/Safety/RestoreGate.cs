using System.Management;
using Microsoft.Win32;
using VelraRa.Core.Platform;

namespace VelraRa.Core.Safety;

/// <summary>One entry in Windows' restore point list (root\default → SystemRestore).</summary>
public record RestorePointInfo(string Description, DateTime Created);

/// <summary>Whether tweaks are unlocked, and why not.</summary>
public record GateResult(bool Unlocked, string Message);

/// <summary>
/// The gate: before any tweak, make sure there is a restore point less than a day old.
/// </summary>
public class RestoreGate
{
    private IRestorePoints _points;
    private IRegistry _registry;   // to lift the one-a-day limit while we create
    private Func<DateTime> _now;

    public const string FrequencyPath = @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore";
    public const string FrequencyName = "SystemRestorePointCreationFrequency";

    public RestoreGate(IRestorePoints points, IRegistry registry, Func<DateTime> now)
    {
        _points = points;
        _registry = registry;
        _now = now;
    }

    /// <summary>
    /// Point descriptions we write always start with this.
    /// </summary>
    private const string Prefix = "VelraRa ";

    /// <summary>
    /// Only points whose description starts with our prefix count, so points made by Windows or
    /// other tools never unlock tweaks. Example: a point created 23h59m ago counts, one 24h ago
    /// does not.
    /// </summary>
    public bool HasRecentPoint()
    {
        var now = _now();
        return _points.List().Any(p =>
            p.Description.StartsWith(Prefix) && now - p.Created < TimeSpan.FromHours(24));
    }

    /// <summary>
    /// Make sure a restore point is ready, creating one if the last is stale.
    /// If creating fails, ask once to turn System Protection on and retry.
    /// Never unlock on a point we couldn't confirm: not being able to roll back
    /// means changes could stick.
    /// </summary>
    public GateResult Ensure(Func<bool> askTurnOnProtection)
    {
        try
        {
            // Taken once so the description timestamp and the freshness check use the same clock
            // reading.
            var now = _now();
            if (HasRecentPoint()) return new GateResult(true,
                "A VelraRa restore point from the last 24 hours is ready. Tweaks are unlocked.");

            // The timestamp makes the description unique per second, which the confirmation check
            // below relies on to find this exact point.
            var desc = Prefix + now.ToString("yyyy-MM-dd HH:mm:ss");
            try { CreateWithoutDailyLimit(desc); }
            catch (Exception first)
            {
                // Asked once: if the user declines, the original failure message is kept; if the
                // retry also fails, the outer catch reports that second error.
                if (!askTurnOnProtection()) return new GateResult(false,
                    "No restore point, so tweaks stay locked. " + first.Message);
                _points.TurnOnProtection();
                CreateWithoutDailyLimit(desc);
            }

            // Confirm the point actually landed.
            var created = _points.List().Any(p => p.Description == desc);
            // A create call returning success is not trusted on its own; the point must appear in
            // the list.
            return created
                ? new GateResult(true, "Restore point created. Tweaks are unlocked.")
                : new GateResult(false, "Windows did not confirm the restore point, so tweaks stay locked. Try again.");
        }
        catch (Exception e)
        {
            // Hard rule: no confirmed restore point, nothing gets changed.
            return new GateResult(false, "No restore point, so tweaks stay locked. " + e.Message);
        }
    }

    /// <summary>
    /// Windows won't mint another restore point within 24h even if we ask it to.
    /// Temporarily set that limit to zero around the create, then put back what
    /// was there, exactly (or nothing, if the value didn't exist before).
    /// </summary>
    private void CreateWithoutDailyLimit(string desc)
    {
        // Read before writing so the finally block can restore the exact prior value and kind.
        var before = _registry.Read(FrequencyPath, FrequencyName);
        try
        {
            _registry.Write(FrequencyPath, FrequencyName, 0, RegistryValueKind.DWord);
            _points.Create(desc);
        }
        finally
        {
            // If the value did not exist before, it is deleted rather than left at zero, so the
            // daily limit returns to Windows' own default.
            if (before.Existed) _registry.Write(FrequencyPath, FrequencyName, before.ToValue(), before.Kind);
            else _registry.Delete(FrequencyPath, FrequencyName);
        }
    }
}

/// <summary>
/// System Restore via the local WMI namespace.
/// </summary>
public class WinRestorePoints : IRestorePoints
{
    private static readonly ManagementScope Scope = new(@"\\.\root\default");

    public IReadOnlyList<RestorePointInfo> List()
    {
        using var searcher = new ManagementObjectSearcher(Scope,
            new ObjectQuery("SELECT Description, CreationTime FROM SystemRestore"));
        return searcher.Get().Cast<ManagementObject>()
            .Select(o => new RestorePointInfo(
                (o["Description"] as string) ?? "",
                ManagementDateTimeConverter.ToDateTime((string)o["CreationTime"])))
            .ToList();
    }

    public void Create(string description)
    {
        using var sr = new ManagementClass(Scope, new ManagementPath("SystemRestore"), null);
        // The two numeric arguments are passed as uint to match the WMI method's parameter types.
        uint rc = Convert.ToUInt32(sr.InvokeMethod("CreateRestorePoint", [description, 12u, 100u]));
        // Any nonzero code throws, so the gate's retry and lock paths see it as a failure.
        if (rc == 0) return;
        // 1058 = ERROR_SERVICE_DISABLED: protection is off on this drive.
        throw new InvalidOperationException(rc == 1058
            ? "System Protection is turned off for this drive."
            : $"Windows could not create the restore point (code {rc}).");
    }

    public void TurnOnProtection()
    {
        using var sr = new ManagementClass(Scope, new ManagementPath("SystemRestore"), null);
        // Only the system drive is enabled; falls back to "C:" if the variable is unset.
        string drive = (Environment.GetEnvironmentVariable("SystemDrive") ?? "C:") + "\\";
        uint rc = Convert.ToUInt32(sr.InvokeMethod("Enable", [drive]));
        if (rc != 0) throw new InvalidOperationException($"Could not turn on System Protection (code {rc}).");
    }
}
