/*
 * Runs TweakEngine over in-memory registry, service, power-plan and GPU stubs, with a BackupStore
 * file in a per-test temp directory. Each kind of catalog action is applied, recorded in the
 * backup, and undone back to its earlier state. Undo often runs through a fresh engine, so the
 * file, not engine memory, carries the state. Other tests cover rollback after a partial failure,
 * old and damaged backup files, and the catalog filter, picker, graphics setups and tier rating.
 */
using Microsoft.Win32;
using VelraRa.Core.Backup;
using VelraRa.Core.Hardware;
using VelraRa.Core.Platform;
using VelraRa.Core.Tweaks;
using VelraRa.Stubs;

namespace VelraRa.Tests;

public sealed class TweakTests : IDisposable
{
    /// <summary>
    /// The power stub starts with this plan, and undo is expected to bring it back.
    /// </summary>
    private static readonly Guid Balanced = new("381b4222-f694-41f0-9685-ff5bb260df2e");
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own directory, and Dispose
    /// deletes it recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly MemoryRegistry _reg = new();
    private readonly MemoryServices _services = new();
    private readonly MemoryPowerPlans _power = new(Balanced);
    private readonly MemoryGpuSettings _gpu = new();

    private string BackupPath => Path.Combine(_dir, "backup.json");
    /// <summary>
    /// Each call builds a new engine over the same backup file, which imitates a restart between
    /// steps.
    /// </summary>
    private TweakEngine Engine() => new(_reg, _services, _power, new BackupStore(BackupPath), _gpu);
    /// <summary>
    /// Single throws if the id is missing or appears twice in the catalog, so a renamed catalog row
    /// fails loudly here.
    /// </summary>
    private static Tweak Row(string id) => TweakCatalog.All.Single(t => t.Id == id);

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void RegistryRowIsAppliedBackedUpAndUndoneFromTheSavedFile()
    {
        const string dvr = @"HKCU\System\GameConfigStore", capture = @"HKCU\Software\Microsoft\Windows\CurrentVersion\GameDVR";
        _reg.Write(dvr, "GameDVR_Enabled", 1, RegistryValueKind.DWord);
        var engine = Engine();

        // Apply sets both values to 0 and creates the capture value where none existed; a second
        // Apply is Skipped because the row already reads as applied.
        Assert.Equal(ResultKind.Applied, engine.Apply(Row("game-dvr-off")).Kind);
        Assert.Equal("0", _reg.Read(dvr, "GameDVR_Enabled").Text);
        Assert.Equal("0", _reg.Read(capture, "AppCaptureEnabled").Text);
        Assert.True(engine.IsApplied(Row("game-dvr-off")));
        Assert.Equal(ResultKind.Skipped, engine.Apply(Row("game-dvr-off")).Kind);

        // A new engine over the same file, as after a restart.
        Assert.Equal(ResultKind.Undone, Engine().Undo(Row("game-dvr-off")).Kind);
        // Undo restores the original DWord 1 and deletes the capture value, because the backup
        // recorded that it had not existed.
        Assert.Equal(SavedValue.From(1, RegistryValueKind.DWord), _reg.Read(dvr, "GameDVR_Enabled"));
        Assert.False(_reg.Read(capture, "AppCaptureEnabled").Existed);
        Assert.False(Engine().IsApplied(Row("game-dvr-off")));
        // Once undone, the row has nothing recorded, so a further Undo is Skipped.
        Assert.Equal(ResultKind.Skipped, Engine().Undo(Row("game-dvr-off")).Kind);
    }

    [Fact]
    public void ListFlagKeepsTheOtherFlags()
    {
        var row = Row("windowed-optimizations");
        var flag = (ListFlagChange)row.Action;
        // Existing flags in the string must survive; apply appends only this row's entry, and undo
        // removes only that entry.
        _reg.Write(flag.Path, flag.Name, "VRROptimizeEnable=0;", RegistryValueKind.String);

        Engine().Apply(row);
        Assert.Equal("VRROptimizeEnable=0;SwapEffectUpgradeEnable=1;", _reg.Read(flag.Path, flag.Name).Text);
        Engine().Undo(row);
        Assert.Equal("VRROptimizeEnable=0;", _reg.Read(flag.Path, flag.Name).Text);
    }

    [Fact]
    public void ServiceIsStoppedAndDisabledThenPutBack()
    {
        var row = Row("diagtrack-off");
        // With no DiagTrack service in the stub, Apply is Skipped instead of failing.
        Assert.Equal(ResultKind.Skipped, Engine().Apply(row).Kind);   // not on this PC
        _services.Services["DiagTrack"] = new ServiceState(StartMode.Automatic, true, true);

        Assert.Equal(ResultKind.Applied, Engine().Apply(row).Kind);
        Assert.Equal(new ServiceState(StartMode.Disabled, false, false), _services.Get("DiagTrack"));
        Assert.Equal(ResultKind.Undone, Engine().Undo(row).Kind);
        // Undo restores the exact state captured at apply time, including both booleans.
        Assert.Equal(new ServiceState(StartMode.Automatic, true, true), _services.Get("DiagTrack"));
    }

    [Fact]
    public void PowerPlanAndSettingGoBackToThePlanActiveAtApplyTime()
    {
        var other = Guid.NewGuid();
        var setting = (PowerSettingChange)Row("cpu-min-100").Action;
        _power.SetSetting(Balanced, setting.Subgroup, setting.Setting, 5, 5);
        _power.SetSetting(other, setting.Subgroup, setting.Setting, 50, 50);

        Engine().Apply(Row("high-perf-plan"));
        Assert.Equal(((PowerPlanChange)Row("high-perf-plan").Action).Plan, _power.Active);
        // Undo returns to Balanced, the plan that was active when the plan change was applied.
        Engine().Undo(Row("high-perf-plan"));
        Assert.Equal(Balanced, _power.Active);

        Engine().Apply(Row("cpu-min-100"));
        Assert.Equal((100u, 100u), _power.GetSetting(Balanced, setting.Subgroup, setting.Setting));
        // Another plan becomes active after apply, but Undo still targets Balanced, where the
        // change was made; the other plan keeps its 50/50.
        _power.SetActive(other);
        Engine().Undo(Row("cpu-min-100"));
        Assert.Equal((5u, 5u), _power.GetSetting(Balanced, setting.Subgroup, setting.Setting));
        Assert.Equal((50u, 50u), _power.GetSetting(other, setting.Subgroup, setting.Setting));
    }

    [Fact]
    public void KeyGroupsActOnlyOnMatchingSubkeys()
    {
        var interfaces = KeyGroups.ParentOf(KeyGroup.ConnectedInterfaces);
        // With no matching subkeys, the group action has nothing to touch and is Skipped.
        Assert.Equal(ResultKind.Skipped, Engine().Apply(Row("nagle-off")).Kind);   // no network yet
        _reg.Write(interfaces + @"\{a}", "DhcpIPAddress", "10.0.0.2", RegistryValueKind.String);
        _reg.Write(interfaces + @"\{b}", "IPAddress", new[] { "0.0.0.0" }, RegistryValueKind.MultiString);
        _reg.Write(interfaces + @"\{c}", "IPAddress", new[] { "", "192.168.1.5" }, RegistryValueKind.MultiString);
        var adapters = KeyGroups.ParentOf(KeyGroup.PhysicalAdapters);
        _reg.Write(adapters + @"\0000", "Characteristics", 0x84, RegistryValueKind.DWord);
        _reg.Write(adapters + @"\0001", "Characteristics", 0x1, RegistryValueKind.DWord);
        // Adapter 0000 (0x84) matches and 0001 (0x1) does not; the non-numbered Properties subkey
        // is also excluded, even though its 0x4 shares a bit with 0x84.
        _reg.Write(adapters + @"\Properties", "Characteristics", 0x4, RegistryValueKind.DWord);

        Engine().Apply(Row("nagle-off"));
        Engine().Apply(Row("interrupt-moderation-off"));
        Assert.Equal([true, false, true], new[] { "{a}", "{b}", "{c}" }
            .Select(k => _reg.Read(interfaces + "\\" + k, "TCPNoDelay").Existed));
        Assert.Equal([true, false, false], new[] { "0000", "0001", "Properties" }
            .Select(k => _reg.Read(adapters + "\\" + k, "*InterruptModeration").Existed));

        Engine().Undo(Row("nagle-off"));
        // TcpAckFrequency did not exist at apply time, so undo deletes it from {a}.
        Assert.False(_reg.Read(interfaces + @"\{a}", "TcpAckFrequency").Existed);

        // A null value is a delete, and Undo puts the old value back.
        _reg.Write(interfaces + @"\{a}", "TcpAckFrequency", 2, RegistryValueKind.DWord);
        // The with-expression keeps the row's id and other fields and swaps only the action, so
        // the backup is stored under the same id.
        var delete = Row("nagle-off") with
        {
            Action = new KeyGroupChange(KeyGroup.ConnectedInterfaces, [new GroupValue("TcpAckFrequency", null, RegistryValueKind.DWord)]),
        };
        Assert.Equal(ResultKind.Applied, Engine().Apply(delete).Kind);
        Assert.False(_reg.Read(interfaces + @"\{a}", "TcpAckFrequency").Existed);
        Engine().Undo(delete);
        // The backup captured DWord 2 before the delete, so Undo writes it back.
        Assert.Equal("2", _reg.Read(interfaces + @"\{a}", "TcpAckFrequency").Text);
    }

    [Fact]
    public void GpuRowsAreSetAndResetOnNvidiaAndSkippedElsewhere()
    {
        Engine().Apply(Row("nv-power"));
        Assert.Equal(1u, _gpu.Get(GpuVendor.Nvidia, "1057EB71"));
        Engine().Undo(Row("nv-power"));
        // Null from the stub means the setting was absent before Apply, so Undo removes it.
        Assert.Null(_gpu.Get(GpuVendor.Nvidia, "1057EB71"));

        var amd = Row("nv-power") with { Action = new GpuSettingChange(GpuVendor.Amd, "1057EB71", 1) };
        var result = Engine().Apply(amd);
        Assert.Equal(ResultKind.Skipped, result.Kind);
        // The skip message must match the real WinGpuSettings text for an unavailable vendor.
        Assert.Equal(new WinGpuSettings().Unavailable(GpuVendor.Amd), result.Message);
    }

    [Fact]
    public void ChangeThatFailsPartwayIsPutBack()
    {
        const string path = @"HKCU\Software\Test";
        _reg.Write(path, "A", 7, RegistryValueKind.DWord);
        // The first value is written, then the second fails because its text is not a DWord. Apply
        // must restore A to 7, report FailedReverted and record nothing, so IsApplied stays false.
        var row = Row("game-mode") with
        {
            Action = new RegistryChange([new RegValue(path, "A", 1, RegistryValueKind.DWord),
                                         new RegValue(path, "B", "not a number", RegistryValueKind.DWord)]),
        };
        Assert.Equal(ResultKind.FailedReverted, Engine().Apply(row).Kind);
        Assert.Equal("7", _reg.Read(path, "A").Text);
        Assert.False(Engine().IsApplied(row));
    }

    [Fact]
    public void OldPrototypeBackupIsUndoneWithTypedValues()
    {
        // A backup entry in the older layout stores its value as text with a lowercase kind. Undo
        // must turn "0" into a DWord 0, not a string.
        File.WriteAllText(BackupPath,
            """{"game-mode": {"Items": [{"Existed": true, "Kind": "dword", "Value": "0"}]}}""");
        Assert.Equal(ResultKind.Undone, Engine().Undo(Row("game-mode")).Kind);
        Assert.Equal(SavedValue.From(0, RegistryValueKind.DWord), _reg.Read(@"HKCU\Software\Microsoft\GameBar", "AutoGameModeEnabled"));
    }

    [Fact]
    public void DamagedBackupAndUnlistedIdsAreReported()
    {
        File.WriteAllText(BackupPath, """{"gone-tweak": {"Items": []}, "game-mode": {"Items": []}}""");
        // Only ids with no catalog row are reported; game-mode is in the catalog and is left out.
        Assert.Equal(["gone-tweak"], Engine().UnknownBackupIds(TweakCatalog.All));
        File.WriteAllText(BackupPath, "{ not json");
        // Loading a file that is not valid JSON sets LoadWarning and sets it aside as exactly one
        // backup.corrupt-*.json file.
        Assert.NotNull(new BackupStore(BackupPath).LoadWarning);
        Assert.Single(Directory.GetFiles(_dir, "backup.corrupt-*.json"));
    }

    [Fact]
    public void FilterSearchesWordingWithinSections()
    {
        // Results follow the catalog order within the page's tabs; an empty or blank query keeps
        // every row of the section. Searching is case-insensitive and ignores surrounding spaces.
        Assert.Equal(["game-mode", "game-dvr-off", "mouse-accel-off", "high-perf-plan", "cpu-min-100", "usb-suspend-off"],
            TweakFilter.ApplyTabs(TweakCatalog.All, "", TweakFilter.TweaksPageTabs).Select(t => t.Id));
        Assert.Equal(["nagle-off", "interrupt-moderation-off"], TweakFilter.Apply(TweakCatalog.All, " ", TweakTab.Network).Select(t => t.Id));
        Assert.Equal(["mouse-accel-off"], TweakFilter.ApplyTabs(TweakCatalog.All, " ACCELERATION ", TweakFilter.TweaksPageTabs).Select(t => t.Id));
        Assert.Empty(TweakFilter.Apply(TweakCatalog.All, "DiagTrack", null));   // action text is not searched
    }

    [Fact]
    public void PickerRecommendsByTierGoalAndLaptop()
    {
        var all = TweakCatalog.All;
        // The expected lists are exact: a laptop with a High tier and the Input goal gets only
        // mouse-accel-off, while Mid with Input adds cpu-min-100.
        Assert.Equal(["game-mode", "game-dvr-off", "mouse-accel-off", "high-perf-plan"],
            TweakPicker.Recommended(all, Tier.Low, Goal.Balanced, false));
        Assert.Equal(["mouse-accel-off", "cpu-min-100"], TweakPicker.Recommended(all, Tier.Mid, Goal.Input, false));
        Assert.Equal(["mouse-accel-off"], TweakPicker.Recommended(all, Tier.High, Goal.Input, true));
        Assert.Equal(["high-perf-plan", "usb-suspend-off"], TweakPicker.OtherTier(all, Tier.Mid).Select(t => t.Id));
        Assert.Equal(["nv-power", "nv-latency"], GraphicsSetups.For(GpuVendor.Nvidia, Goal.Input));
        Assert.Empty(GraphicsSetups.For(GpuVendor.Amd, Goal.Fps));
        // Every id named by a graphics setup must exist in the catalog, or applying that setup
        // could not find its rows.
        Assert.All(GraphicsSetups.For(GpuVendor.Nvidia, Goal.Fps).Concat(GraphicsSetups.For(GpuVendor.Nvidia, Goal.Balanced)),
            id => Assert.Contains(all, t => t.Id == id));
    }

    [Theory]
    [InlineData(4, 8, 4, Tier.Low)]       // a small GPU forces Low
    [InlineData(16, 64, 4, Tier.Low)]
    [InlineData(6, 15, 5.5, Tier.Mid)]
    [InlineData(8, 16, 12, Tier.High)]
    [InlineData(6, 16, 12, Tier.Mid)]     // High needs a second top score
    public void TierRaterThresholds(int cores, int ram, double vram, Tier tier) =>
        Assert.Equal(tier, TierRater.Rate(new PcSpecs("cpu", cores, ram, "gpu", vram, false, 100, "")));
}
