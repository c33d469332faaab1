/*
 * Tests RestoreGate against in-memory registry and restore-point stubs that share one fixed clock.
 * The tests check when Ensure unlocks, when it creates a restore point, when it calls the ask
 * callback, and that the frequency registry value ends as it started.
 */
using Microsoft.Win32;
using VelraRa.Core.Platform;
using VelraRa.Core.Safety;
using VelraRa.Stubs;

namespace VelraRa.Tests;

public class RestoreGateTests
{
    /// <summary>
    /// A fixed clock makes every point age exact, for example 11 hours (recent) and 25 hours
    /// (stale).
    /// </summary>
    private static readonly DateTime Now = new(2026, 12, 1, 12, 0, 0);
    private readonly MemoryRegistry _reg = new();
    private readonly MemoryRestorePoints _points;
    private readonly RestoreGate _gate;

    public RestoreGateTests()
    {
        // The stubs and the gate share one registry and clock, so a point created during Ensure is
        // stamped with Now and the frequency value is seen the same way by both.
        _points = new MemoryRestorePoints(() => Now, _reg) { ProtectionOn = true };
        _gate = new RestoreGate(_points, _reg, () => Now);
    }

    [Fact]
    public void RecentPointUnlocksWithoutANewOne()
    {
        _points.Points.Add(new RestorePointInfo("VelraRa 2026-12-01 01:00:00", Now.AddHours(-11)));
        // The callback throws if it is called, so a pass proves that an 11-hour-old point unlocks
        // without asking and without creating a point.
        Assert.True(_gate.Ensure(() => throw new Exception("not asked")).Unlocked);
        Assert.Single(_points.Points);
    }

    [Fact]
    public void StalePointGetsANewOneWithTheDailyLimitLiftedAndPutBack()
    {
        _points.Points.Add(new RestorePointInfo("VelraRa 2026-11-30 11:00:00", Now.AddHours(-25)));
        _points.Points.Add(new RestorePointInfo("Windows Update", Now.AddHours(-1)));   // not ours
        // The frequency value exists before Ensure runs, and the last assert requires the same
        // DWord 1440 afterwards.
        _reg.Write(RestoreGate.FrequencyPath, RestoreGate.FrequencyName, 1440, RegistryValueKind.DWord);

        Assert.True(_gate.Ensure(() => false).Unlocked);
        Assert.True(_gate.HasRecentPoint());
        Assert.Equal(SavedValue.From(1440, RegistryValueKind.DWord), _reg.Read(RestoreGate.FrequencyPath, RestoreGate.FrequencyName));
    }

    [Fact]
    public void FailedCreateAsksTurnsProtectionOnAndRetries()
    {
        _points.ProtectionOn = false;
        Assert.True(_gate.Ensure(() => true).Unlocked);
        Assert.True(_points.ProtectionOn);
        // The value did not exist before, so it must not exist after the retry either.
        Assert.False(_reg.Read(RestoreGate.FrequencyPath, RestoreGate.FrequencyName).Existed);
    }

    [Fact]
    public void DeclinedAskStaysLocked()
    {
        _points.ProtectionOn = false;
        var result = _gate.Ensure(() => false);
        Assert.False(result.Unlocked);
        Assert.Contains("System Protection is turned off", result.Message);
        Assert.Empty(_points.Points);
    }
}
