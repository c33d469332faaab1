/*
 * Drives the main window's tabs: tweaks, game boost, cleaning, benchmark recording, licence,
 * themes, updates and the support report. The Core objects are built once in the fields and the
 * constructor and are shared by the handlers. Hardware is read once at construction, and it fixes
 * the tier and GPU vendor that pick the recommended tweaks. Four sets of ticked IDs keep the
 * user's choices across list redraws because Row writes into them directly. Slow work runs through
 * Task.Run, its result is written to a text block after the await, and the button that started it
 * stays disabled until a finally turns it back on.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using VelraRa.Core;
using VelraRa.Core.Backup;
using VelraRa.Core.Benchmarks;
using VelraRa.Core.Boost;
using VelraRa.Core.Cleaning;
using VelraRa.Core.Hardware;
using VelraRa.Core.Licensing;
using VelraRa.Core.Platform;
using VelraRa.Core.Safety;
using VelraRa.Core.Settings;
using VelraRa.Core.Tweaks;
using VelraRa.Core.Updates;
using Velopack;

namespace VelraRa.App;

public partial class MainWindow : Window
{
    private readonly SettingsStore _settingsStore;
    /// <summary>
    /// Not readonly: each change (boost depth, theme) replaces it with a `with` copy, which is then
    /// saved at once.
    /// </summary>
    private AppSettings _settings;
    private readonly BackupStore _backup = new(BackupStore.DefaultPath);
    private readonly WinRegistry _registry = new();
    private readonly WinServices _services;
    private readonly TweakEngine _engine;
    private readonly RestoreGate _gate;
    /// <summary>
    /// The hardware snapshot is taken once, when the window is built. PcLine, the tier and the GPU
    /// vendor all come from it, so hardware changed while the window is open is not picked up.
    /// </summary>
    private readonly PcSpecs _specs = new WinHardwareInfo().Read();
    private readonly Tier _tier;
    private readonly GpuVendor _vendor;
    private readonly LicenseStore _licenseStore = new(LicenseStore.DefaultPath);
    private readonly LicenseClient _licenseClient = new(new HttpClient(), LicenseConfig.ServerUrl);
    private readonly TokenVerifier _verifier = new(LicenseConfig.PublicKey);
    /// <summary>
    /// This PC's identifier. It is sent with activation and trial requests and passed to
    /// LicenseEvaluator along with the saved token.
    /// </summary>
    private readonly string _pc = PcId.ForThisPc();
    /// <summary>
    /// Reassigned wholesale by PickTweaks whenever the goal changes, so any ticks made by hand
    /// before that are replaced. The three sets below are readonly and are only added to or removed
    /// from.
    /// </summary>
    private HashSet<string> _tickedTweaks = [];
    private readonly BoostStore _boostStore = new(BoostStore.DefaultPath);
    private readonly HashSet<string> _tickedApps = [], _tickedServices = [], _tickedClean = [];
    private readonly BenchmarkStore _benchStore = new(BenchmarkStore.DefaultPath);
    /// <summary>
    /// The source for the benchmark run in progress. Record replaces it on each run, and
    /// CancelRecording cancels it.
    /// </summary>
    private CancellationTokenSource? _recording;
    /// <summary>
    /// Set together with _update by CheckForUpdates, and read only by InstallUpdate, which can be
    /// reached only once InstallButton has been made visible.
    /// </summary>
    private UpdateManager? _updates;
    private UpdateInfo? _update;

    public MainWindow(SettingsStore settingsStore, AppSettings settings)
    {
        InitializeComponent();
        _settingsStore = settingsStore;
        _settings = settings;
        // The order follows construction dependencies: services need the registry to read
        // delayed-start flags, and the engine and gate are built from the registry and services.
        _services = new WinServices(_registry);
        _engine = new TweakEngine(_registry, _services, new WinPowerPlans(), _backup, new WinGpuSettings());
        _gate = new RestoreGate(new WinRestorePoints(), _registry, () => DateTime.Now);
        // Tier and vendor must be set before SetUpTweaks, because PickTweaks reads both of them.
        _tier = TierRater.Rate(_specs);
        _vendor = GpuVendors.From(_specs.GpuNames);
        // Comes after _engine and _services are built, since the warning checks query both.
        ShowWarnings();
        SetUpTweaks();
        SetUpBoost();
        // Not awaited, so the window opens without waiting for the folder sizes to be measured on
        // a worker thread; the clean list fills in later.
        _ = ShowClean();
        ShowBenchmarks();
        ShowLicence();
        SetUpThemes();
        VersionLine.Text = $"VelraRa {Version}";
    }

    /// <summary>
    /// Empty when the assembly carries no version, so the line then reads just "VelraRa ".
    /// </summary>
    private static string Version => typeof(MainWindow).Assembly.GetName().Version?.ToString() ?? "";

    /// <summary>
    /// Collects each start-up problem as one line. The block collapses when there is nothing to
    /// say.
    /// </summary>
    private void ShowWarnings()
    {
        var warnings = new List<string>();
        if (_backup.LoadWarning is { } damaged) warnings.Add(damaged);
        // Returns the backup IDs that the current catalogue has no tweak for, and the message
        // lists them comma-separated.
        var unknown = _engine.UnknownBackupIds(TweakCatalog.All);
        if (unknown.Count > 0)
            warnings.Add($"An earlier version of VelraRa applied tweaks it no longer lists ({string.Join(", ", unknown)}). " +
                         "Use System Restore and pick the VelraRa restore point to undo them.");
        // A null signed-in user is compared as an empty string.
        if (!AccountCheck.SameAccount(Environment.UserName, AccountCheck.SignedInUser() ?? ""))
            warnings.Add($"VelraRa runs as {Environment.UserName}, not as the account signed in on this PC, " +
                         "so its changes would land in that other account's profile.");
        // A GameBoost built without app or service lists is enough to ask IsActive. It shares
        // _services and _boostStore with the boosts the Boost tab builds.
        if (new GameBoost(new WinProcesses(), _services, _boostStore).IsActive)
            warnings.Add("A boost from an earlier run is still in place: Restore on the Boost tab puts everything back.");
        Warnings.Text = string.Join("\n", warnings);
        Warnings.Visibility = warnings.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Evaluated fresh on each call from the saved token and the current time, so an expiry is
    /// judged at the moment of Apply, Describe or the report, not at start-up.
    /// </summary>
    private LicenseState Licence() =>
        LicenseEvaluator.Evaluate(_licenseStore.Load().Token, _verifier, _pc, DateTimeOffset.Now);

    /// <summary>The lines that have something to say, one under the other.</summary>
    private static string Lines(params string?[] lines) => string.Join("\n", lines.OfType<string>());

    /// <summary>"Label: a, b", or null for an empty list.</summary>
    private static string? Listed(string label, IReadOnlyList<string> items) =>
        items.Count > 0 ? $"{label}: {string.Join(", ", items)}" : null;

    /// <summary>
    /// A bold group title with extra space above it, used to split the Boost list into groups.
    /// </summary>
    private static void Header(Panel panel, string text) =>
        panel.Children.Add(new TextBlock { Text = text, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 2) });

    /// <summary>A ticked row, with the accent's soft colour behind it while ticked.</summary>
    private static Border Row(string text, ISet<string> ticked, string id)
    {
        // The border carries the highlight, so the whole row is coloured and not just the box.
        var border = new Border { Padding = new Thickness(6), Margin = new Thickness(0, 1, 0, 1) };
        var box = new CheckBox
        {
            Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap },
            IsChecked = ticked.Contains(id),
        };
        // SetResourceReference keeps the row tied to the AccentSoft key, so a later theme switch
        // recolours ticked rows. ClearValue goes back to no background.
        void Mark()
        {
            if (box.IsChecked == true) border.SetResourceReference(Border.BackgroundProperty, "AccentSoft");
            else border.ClearValue(Border.BackgroundProperty);
        }
        // The handlers write straight into the shared set, so the set, not the checkbox, records
        // the choice, and that choice survives the list being cleared and rebuilt.
        box.Checked += (_, _) => { ticked.Add(id); Mark(); };
        box.Unchecked += (_, _) => { ticked.Remove(id); Mark(); };
        // IsChecked is set before these handlers are attached, so Checked never fires for a row
        // that starts ticked; this call gives that row its colour.
        Mark();
        border.Child = box;
        return border;
    }

    // ---------- Tweaks ----------

    private void SetUpTweaks()
    {
        PcLine.Text = $"{_specs.CpuName} · {_specs.Cores} cores · {_specs.RamGB} GB RAM · {_specs.GpuNames} · " +
                      $"{_specs.VramGB} GB VRAM · {_tier} tier";
        // The first entry is a plain string and the rest are TweakTab values. ShowTweaks tells
        // them apart with `is TweakTab`.
        SectionBox.ItemsSource = new object[] { "Tweaks", TweakTab.Services, TweakTab.Network, TweakTab.Advanced, TweakTab.Graphics };
        SectionBox.SelectedIndex = 0;
        GoalBox.ItemsSource = Enum.GetValues<Goal>();
        GoalBox.SelectedIndex = 0;
        // Runs before any handlers are attached, so setting the indices above does not trigger
        // redraws. PickTweaks draws the list itself.
        PickTweaks();
        SectionBox.SelectionChanged += (_, _) => ShowTweaks();
        SearchBox.TextChanged += (_, _) => ShowTweaks();
        // A goal change rewrites the tick set. Section and search changes only redraw with the
        // ticks kept.
        GoalBox.SelectionChanged += (_, _) => PickTweaks();
    }

    private void PickTweaks()
    {
        // The cast holds because GoalBox is filled only with Goal values.
        var goal = (Goal)GoalBox.SelectedItem;
        // Recommended tweaks for the tier, goal and laptop flag, plus the vendor's graphics set.
        // Since the result is a HashSet, an ID found in both lists counts once.
        _tickedTweaks = [.. TweakPicker.Recommended(TweakCatalog.All, _tier, goal, _specs.IsLaptop),
                         .. GraphicsSetups.For(_vendor, goal)];
        ShowTweaks();
    }

    private void ShowTweaks()
    {
        // The "Tweaks" string entry shows the combined page made of TweaksPageTabs. A TweakTab
        // entry filters to that one tab. The search text applies in both cases.
        var rows = SectionBox.SelectedItem is TweakTab tab
            ? TweakFilter.Apply(TweakCatalog.All, SearchBox.Text, tab)
            : TweakFilter.ApplyTabs(TweakCatalog.All, SearchBox.Text, TweakFilter.TweaksPageTabs);
        // Worked out once per redraw rather than once per row.
        var otherTier = TweakPicker.OtherTier(TweakCatalog.All, _tier);
        TweakList.Children.Clear();
        foreach (var t in rows)
        {
            // The marks are appended in a fixed order; a Pro tweak that is applied and belongs to
            // the other tier reads "Name · Pro · applied · for <tab> PCs".
            var marks = (ProAccess.IsPro(t) ? " · Pro" : "") + (_engine.IsApplied(t) ? " · applied" : "") +
                        (otherTier.Contains(t) ? $" · for {t.Tab} PCs" : "");
            TweakList.Children.Add(Row($"{t.Name}{marks}\n{t.Effect}\nTrade-off: {t.TradeOff}", _tickedTweaks, t.Id));
        }
    }

    /// <summary>
    /// Walks the catalogue, so results follow catalogue order rather than the order of ticking, and
    /// ticked IDs with no catalogue entry are skipped.
    /// </summary>
    private IEnumerable<Tweak> TickedTweaks() => TweakCatalog.All.Where(t => _tickedTweaks.Contains(t.Id));

    private void ApplyTweaks(object sender, RoutedEventArgs e)
    {
        // Ensure is given a callback it can use to ask the user; the callback returns true only
        // when the user answers Yes.
        var gate = _gate.Ensure(() => MessageBox.Show(this,
            "Windows couldn't make a restore point. Turn on System Protection for the system drive and try again?",
            "VelraRa", MessageBoxButton.YesNo) == MessageBoxResult.Yes);
        // No tweak is touched unless the gate unlocks, and the gate's message is then the only
        // output.
        if (!gate.Unlocked) { TweakOutcome.Text = gate.Message; return; }
        // The licence is read once for the whole batch.
        var free = Licence().Access == Access.Free;
        // On the free tier, Pro tweaks get a "needs Pro." line and Apply is never called for them.
        // ToList forces every Apply to run before the text is built.
        var lines = TickedTweaks().Select(t => free && ProAccess.IsPro(t)
            ? $"{t.Name}: needs Pro."
            : $"{t.Name}: {_engine.Apply(t).Message}").ToList();
        // The gate's message goes on the first line, above one line per tweak.
        TweakOutcome.Text = string.Join("\n", lines.Prepend(gate.Message));
        // Redrawn so the " · applied" marks match the engine's new state.
        ShowTweaks();
    }

    private void UndoTweaks(object sender, RoutedEventArgs e)
    {
        // Undo runs without the restore-point gate and without a licence check, giving one result
        // line per ticked tweak.
        TweakOutcome.Text = string.Join("\n", TickedTweaks().Select(t => $"{t.Name}: {_engine.Undo(t).Message}"));
        ShowTweaks();
    }

    // ---------- Boost ----------

    private void SetUpBoost()
    {
        // Setting IsChecked here does not raise Click, so loading the saved value does not save it
        // again.
        DeepBox.IsChecked = _settings.BoostDeep;
        // A user click saves the new depth and redraws, so deep services appear or drop out of the
        // list.
        DeepBox.Click += (_, _) =>
        {
            _settings = _settings with { BoostDeep = DeepBox.IsChecked == true };
            _settingsStore.Save(_settings);
            ShowBoost();
        };
        // A boost that was never restored, even before a restart, can still be put back.
        RestoreButton.IsEnabled = NewBoost().IsActive;
        // Runs after RestoreButton is set, so the first list already honours the saved depth.
        ShowBoost();
    }

    private void ShowBoost()
    {
        // Every redraw builds new rows, and the tick sets keep the choices.
        BoostList.Children.Clear();
        Header(BoostList, "Optional apps");
        // Apps are keyed by Name in _tickedApps. The optional and background groups share that
        // set.
        foreach (var a in BoostCatalog.Apps.Where(a => a.Optional)) BoostList.Children.Add(Row(a.Name, _tickedApps, a.Name));
        Header(BoostList, "Background apps");
        foreach (var a in BoostCatalog.Apps.Where(a => !a.Optional)) BoostList.Children.Add(Row(a.Name, _tickedApps, a.Name));
        Header(BoostList, "Services");
        // Deep services are listed only while DeepBox is ticked.
        foreach (var s in BoostCatalog.Services.Where(s => DeepBox.IsChecked == true || !s.Deep))
            BoostList.Children.Add(Row(s.Name, _tickedServices, s.Name));
    }

    /// <summary>
    /// Each handler builds its own GameBoost from the current ticks, in catalogue order. Only
    /// _services and _boostStore are shared between these instances.
    /// </summary>
    private GameBoost NewBoost() => new(new WinProcesses(), _services, _boostStore,
        [.. BoostCatalog.Apps.Where(a => _tickedApps.Contains(a.Name))],
        [.. BoostCatalog.Services.Where(s => _tickedServices.Contains(s.Name))]);

    private async void RunBoost(object sender, RoutedEventArgs e)
    {
        var boost = NewBoost();
        // Read on the UI thread before Task.Run, because WPF controls can't be touched from the
        // worker.
        var deep = DeepBox.IsChecked == true;
        BoostButton.IsEnabled = false;
        BoostOutcome.Text = "Boosting…";
        try
        {
            var r = await Task.Run(() => boost.Run(deep));
            // Listed returns null for an empty list and Lines drops nulls, so a run with nothing
            // left open and no failures shows only the summary and the count line.
            BoostOutcome.Text = Lines(r.Summary, r.CountLine, Listed("Left open, in use", r.LeftOpen), Listed("Failed", r.Failed));
        }
        catch (Exception ex) { BoostOutcome.Text = ex.Message; }
        finally
        {
            BoostButton.IsEnabled = true;
            // Runs after failures too, so Restore stays available whenever the boost still reports
            // being active.
            RestoreButton.IsEnabled = boost.IsActive;
        }
    }

    private async void RestoreBoost(object sender, RoutedEventArgs e)
    {
        var boost = NewBoost();
        RestoreButton.IsEnabled = false;
        BoostOutcome.Text = "Putting things back…";
        try
        {
            // The method group runs Restore on a worker thread.
            var r = await Task.Run(boost.Restore);
            // Empty groups drop out, and "Restore finished." is always the last line.
            BoostOutcome.Text = Lines(Listed("Reopened", r.Reopened), Listed("Restarted", r.Restarted),
                                      Listed("Failed", r.Failed), "Restore finished.");
        }
        catch (Exception ex) { BoostOutcome.Text = ex.Message; }
        finally { RestoreButton.IsEnabled = boost.IsActive; }
    }

    // ---------- Clean ----------

    private async Task ShowClean()
    {
        // RunClean uses the same 24-hour offset, so the sizes shown line up with what Clean is
        // given.
        var cutoff = DateTime.Now.AddHours(-24);
        // ToList sits inside Task.Run so the measuring happens on the worker; a lazy query would
        // run it on the UI thread inside Zip.
        var sizes = await Task.Run(() => Cleaner.Targets.Select(t => Cleaner.Measure(t, cutoff)).ToList());
        CleanList.Children.Clear();
        // Zip pairs each target with the measurement made for it, since both sequences come from
        // Cleaner.Targets in the same order.
        foreach (var (t, size) in Cleaner.Targets.Zip(sizes))
            CleanList.Children.Add(Row($"{t.Name}: {Cleaner.FormatSize(size.Bytes)} in {size.Files} files\n{t.Description}",
                                       _tickedClean, t.Id));
    }

    private async void RunClean(object sender, RoutedEventArgs e)
    {
        var cutoff = DateTime.Now.AddHours(-24);
        // The targets are fixed on the UI thread before the worker starts, so ticks made mid-run
        // don't change this run.
        var targets = Cleaner.Targets.Where(t => _tickedClean.Contains(t.Id)).ToList();
        CleanButton.IsEnabled = false;
        CleanOutcome.Text = "Cleaning…";
        try
        {
            // As in ShowClean, ToList inside Task.Run makes the cleaning itself run on the worker.
            var results = await Task.Run(() => targets.Select(t => Cleaner.Clean(t, cutoff)).ToList());
            // Totals across targets; for example, two targets freeing 1,000 and 2,000 bytes report
            // FormatSize(3000).
            CleanOutcome.Text = $"Freed {Cleaner.FormatSize(results.Sum(r => r.FreedBytes))}, " +
                                $"{results.Sum(r => r.Deleted)} files removed, {results.Sum(r => r.Skipped)} files in use left alone.";
            // Remeasures so the list shows what is left. A failure here also lands in the catch
            // below.
            await ShowClean();
        }
        catch (Exception ex) { CleanOutcome.Text = ex.Message; }
        finally { CleanButton.IsEnabled = true; }
    }

    // ---------- Benchmark ----------

    private void ShowBenchmarks() =>
        BenchList.ItemsSource = _benchStore.All.Reverse().Select(r =>
            $"{r.When:g} · {r.Game} · {r.AvgFps:0} fps average · {r.Low1Fps:0} fps 1% low · {r.Seconds} s · {r.TweaksOn} tweaks on").ToList();

    private async void Record(object sender, RoutedEventArgs e)
    {
        // A non-number, zero or a negative count stops here, before any state or button is
        // changed.
        if (!int.TryParse(SecondsBox.Text, out var seconds) || seconds <= 0)
        {
            BenchOutcome.Text = "Enter how many seconds to record.";
            return;
        }
        _recording = new CancellationTokenSource();
        RecordButton.IsEnabled = false;
        CancelButton.IsEnabled = true;
        // The five seconds announced here match the 5 passed to RecordAsync below.
        BenchOutcome.Text = $"Switch to your game: recording starts in 5 seconds and lasts {seconds} seconds.";
        try
        {
            // PresentMon.exe is expected in the app's own folder.
            var recorder = new PresentMonRecorder(Path.Combine(AppContext.BaseDirectory, "PresentMon.exe"));
            var csv = await recorder.RecordAsync(seconds, 5, _recording.Token);
            // A null result means no game was recognised; the pattern both tests for null and
            // binds a.
            if (FrameAnalyzer.Analyze(csv) is not { } a)
            {
                BenchOutcome.Text = "No game was found in the recording. Record while the game runs.";
                return;
            }
            // The number of tweaks on is the count of IDs held in the backup store at the moment
            // of recording.
            var result = new BenchmarkResult(DateTime.Now, a.Game, seconds, a.AvgFps, a.Low1Fps, a.Frames, _backup.Ids.Count);
            // Looked up before Add, so the new result is never compared with itself.
            var previous = _benchStore.PreviousRun(result);
            _benchStore.Add(result);
            // The comparison line appears only when an earlier run was found.
            BenchOutcome.Text = Lines($"{a.Game}: {a.AvgFps:0} fps average, {a.Low1Fps:0} fps 1% low",
                previous is null ? null : $"Against the last run: {BenchmarkCompare.Describe(previous.AvgFps, result.AvgFps)}");
            ShowBenchmarks();
        }
        catch (OperationCanceledException) { BenchOutcome.Text = "Recording cancelled."; }
        catch (Exception ex) { BenchOutcome.Text = ex.Message; }
        finally
        {
            RecordButton.IsEnabled = true;
            CancelButton.IsEnabled = false;
        }
    }

    /// <summary>
    /// Does nothing when no recording has ever started.
    /// </summary>
    private void CancelRecording(object sender, RoutedEventArgs e) => _recording?.Cancel();

    // ---------- Licence ----------

    private static string Describe(LicenseState s) => (s.Access, s.Reason) switch
    {
        (Access.Pro, _) => $"Pro, {s.Plan} plan, until {s.Expires:d}",
        (Access.Trial, _) => $"Trial until {s.Expires:d}",
        (_, EndReason.TrialEnded) => $"Free: the trial ended on {s.Expires:d}.",
        (_, EndReason.NeedsReconnect) => $"Free: your {s.Plan} licence ran to {s.Expires:d} and needs to reconnect. Press Activate.",
        _ => "Free",
    };

    private void ShowLicence() => LicenceLine.Text = Describe(Licence());

    private async void Activate(object sender, RoutedEventArgs e)
    {
        // An empty box reconnects with the saved key.
        var key = string.IsNullOrWhiteSpace(KeyBox.Text) ? _licenseStore.Load().Key : KeyBox.Text.Trim();
        // Reached when both the box and the saved key are blank.
        if (string.IsNullOrWhiteSpace(key)) { LicenceOutcome.Text = "Enter your licence key."; return; }
        // The key is passed on so that a successful activation saves it.
        await AskServer(() => _licenseClient.ActivateAsync(key, _pc), key);
    }

    /// <summary>
    /// A null key tells AskServer to keep the saved key on success and never clear it.
    /// </summary>
    private async void StartTrial(object sender, RoutedEventArgs e) =>
        await AskServer(() => _licenseClient.StartTrialAsync(_pc), null);

    private async Task AskServer(Func<Task<ServerResult>> call, string? key)
    {
        // Both buttons are disabled together, so an activation and a trial request cannot overlap.
        ActivateButton.IsEnabled = TrialButton.IsEnabled = false;
        LicenceOutcome.Text = "Asking the licence server…";
        try
        {
            var r = await Task.Run(call);
            // Loaded after the reply, so the key on file can be kept or dropped.
            var saved = _licenseStore.Load();
            if (r.Token is not null)
            {
                // For a trial the saved key is kept; for an activation the entered key replaces
                // it.
                _licenseStore.Save(new LicenseFile(r.Token, key ?? saved.Key));
                LicenceOutcome.Text = "";
            }
            else
            {
                // Only a rejected key from an activation clears the saved key. Other errors, and
                // every trial error, leave it.
                if (key is not null && r.KeyRejected) _licenseStore.Save(saved with { Key = null });
                LicenceOutcome.Text = r.Error;
            }
            // Redrawn on both success and error, since either may change the licence state.
            ShowLicence();
        }
        catch (Exception ex) { LicenceOutcome.Text = ex.Message; }
        finally { ActivateButton.IsEnabled = TrialButton.IsEnabled = true; }
    }

    /// <summary>
    /// With UseShellExecute the address opens in the default handler. The returned Process, if any,
    /// is disposed at once.
    /// </summary>
    private void BuyPro(object sender, RoutedEventArgs e) =>
        Process.Start(new ProcessStartInfo(LicenseConfig.BuyUrl) { UseShellExecute = true })?.Dispose();

    // ---------- Theme ----------

    private void SetUpThemes()
    {
        foreach (var theme in ThemeCatalog.All)
        {
            // Each button is painted with its own theme's gradient so the choice can be previewed.
            var button = new Button { Content = theme.Name, Background = ThemeManager.Gradient(theme), Width = 140, Height = 60 };
            button.Click += (_, _) =>
            {
                // Swapping the brushes recolours everything bound by DynamicResource, including
                // the AccentSoft rows.
                ThemeManager.Apply(theme);
                // Saved so App.OnStartup applies the same theme at the next start.
                _settings = _settings with { ThemeId = theme.Id };
                _settingsStore.Save(_settings);
            };
            ThemePanel.Children.Add(button);
        }
    }

    // ---------- About ----------

    private async void CheckForUpdates(object sender, RoutedEventArgs e)
    {
        var updates = new UpdateManager(LicenseConfig.UpdateUrl);
        // When the app is not an installed copy, the check stops here and the update button is
        // never disabled.
        if (!updates.IsInstalled) { AboutOutcome.Text = "Updates come with the installed app."; return; }
        UpdateButton.IsEnabled = false;
        AboutOutcome.Text = "Looking for updates…";
        try
        {
            var info = await Task.Run(updates.CheckForUpdatesAsync);
            // A null result means no newer release was found.
            if (info is null) { AboutOutcome.Text = "VelraRa is up to date."; return; }
            (_updates, _update) = (updates, info);
            // Missing release notes are passed on as empty text.
            AboutOutcome.Text = $"Version {info.TargetFullRelease.Version} is ready.\n\n" +
                                ReleaseNotes.ToPlainText(info.TargetFullRelease.NotesMarkdown ?? "");
            InstallButton.Visibility = Visibility.Visible;
        }
        catch (Exception ex) { AboutOutcome.Text = ex.Message; }
        finally { UpdateButton.IsEnabled = true; }
    }

    private async void InstallUpdate(object sender, RoutedEventArgs e)
    {
        InstallButton.IsEnabled = false;
        AboutOutcome.Text = "Downloading the update…";
        try
        {
            // The download runs on a worker. Apply and restart happen back on the UI thread.
            await Task.Run(() => _updates!.DownloadUpdatesAsync(_update!));
            _updates!.ApplyUpdatesAndRestart(_update!);
        }
        catch (Exception ex)
        {
            AboutOutcome.Text = ex.Message;
            // The button is turned back on only after a failure.
            InstallButton.IsEnabled = true;
        }
    }

    private void ExportReport(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            FileName = $"VelraRa report {DateTime.Now:yyyy-MM-dd}.txt", Filter = "Text files|*.txt",
        };
        // A cancelled dialog writes nothing.
        if (dialog.ShowDialog(this) != true) return;
        try
        {
            var saved = _licenseStore.Load();
            var signedIn = AccountCheck.SignedInUser();
            var recentPoint = _gate.HasRecentPoint();
            // Each check is a name, whether it passed, and a detail line.
            var checks = new[]
            {
                ("Restore point from the last 24 hours", recentPoint, recentPoint ? "found" : "none yet"),
                ("Running as the signed-in account", AccountCheck.SameAccount(Environment.UserName, signedIn ?? ""),
                    $"{Environment.UserName}, signed in: {signedIn ?? "unknown"}"),
                ("Saved originals readable", _backup.LoadWarning is null, _backup.LoadWarning ?? "backup.json read"),
            };
            // Only file names go in the report, not paths. The list is empty when the data folder
            // does not exist.
            var files = Directory.Exists(AppPaths.DataDir)
                ? Directory.GetFiles(AppPaths.DataDir).Select(f => Path.GetFileName(f))
                : [];
            // Build also receives the saved key and token as a separate list, with blank strings
            // for any that are missing.
            File.WriteAllText(dialog.FileName, SupportReport.Build(Version, Environment.OSVersion.VersionString, files,
                Describe(Licence()), _backup.Ids.Count, checks, Log.Path, [saved.Key ?? "", saved.Token ?? ""]));
            AboutOutcome.Text = "Report saved to " + dialog.FileName;
        }
        catch (Exception ex) { AboutOutcome.Text = ex.Message; }
    }
}
