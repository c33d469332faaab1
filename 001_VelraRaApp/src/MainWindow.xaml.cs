using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using VelraRa.Core.Backup;
using VelraRa.Core.Hardware;
using VelraRa.Core.Licensing;
using VelraRa.Core.Platform;
using VelraRa.Core.Safety;
using VelraRa.Core.Settings;
using VelraRa.Core.Tweaks;

namespace VelraRa.App;

public partial class MainWindow : Window
{
    private readonly SettingsStore _settingsStore;
    private AppSettings _settings;
    private readonly BackupStore _backup = new(BackupStore.DefaultPath);
    private readonly WinRegistry _registry = new();
    private readonly WinServices _services;
    private readonly TweakEngine _engine;
    private readonly RestoreGate _gate;
    private readonly PcSpecs _specs = new WinHardwareInfo().Read();
    private readonly Tier _tier;
    private readonly GpuVendor _vendor;
    private readonly LicenseStore _licenseStore = new(LicenseStore.DefaultPath);
    private readonly LicenseClient _licenseClient = new(new HttpClient(), LicenseConfig.ServerUrl);
    private readonly TokenVerifier _verifier = new(LicenseConfig.PublicKey);
    private readonly string _pc = PcId.ForThisPc();
    private HashSet<string> _tickedTweaks = [];

    public MainWindow(SettingsStore settingsStore, AppSettings settings)
    {
        InitializeComponent();
        _settingsStore = settingsStore;
        _settings = settings;
        _services = new WinServices(_registry);
        _engine = new TweakEngine(_registry, _services, new WinPowerPlans(), _backup, new WinGpuSettings());
        _gate = new RestoreGate(new WinRestorePoints(), _registry, () => DateTime.Now);
        _tier = TierRater.Rate(_specs);
        _vendor = GpuVendors.From(_specs.GpuNames);
        ShowWarnings();
        SetUpTweaks();
    }

    private void ShowWarnings()
    {
        var warnings = new List<string>();
        if (_backup.LoadWarning is { } damaged) warnings.Add(damaged);
        var unknown = _engine.UnknownBackupIds(TweakCatalog.All);
        if (unknown.Count > 0)
            warnings.Add($"An earlier version of VelraRa applied tweaks it no longer lists ({string.Join(", ", unknown)}). " +
                         "Use System Restore and pick the VelraRa restore point to undo them.");
        if (!AccountCheck.SameAccount(Environment.UserName, AccountCheck.SignedInUser() ?? ""))
            warnings.Add($"VelraRa runs as {Environment.UserName}, not as the account signed in on this PC, " +
                         "so its changes would land in that other account's profile.");
        Warnings.Text = string.Join("\n", warnings);
        Warnings.Visibility = warnings.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private LicenseState Licence() =>
        LicenseEvaluator.Evaluate(_licenseStore.Load().Token, _verifier, _pc, DateTimeOffset.Now);

    /// <summary>A ticked row, with the accent's soft colour behind it while ticked.</summary>
    private static Border Row(string text, ISet<string> ticked, string id)
    {
        var border = new Border { Padding = new Thickness(6), Margin = new Thickness(0, 1, 0, 1) };
        var box = new CheckBox
        {
            Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap },
            IsChecked = ticked.Contains(id),
        };
        void Mark()
        {
            if (box.IsChecked == true) border.SetResourceReference(Border.BackgroundProperty, "AccentSoft");
            else border.ClearValue(Border.BackgroundProperty);
        }
        box.Checked += (_, _) => { ticked.Add(id); Mark(); };
        box.Unchecked += (_, _) => { ticked.Remove(id); Mark(); };
        Mark();
        border.Child = box;
        return border;
    }

    // ---------- Tweaks ----------

    private void SetUpTweaks()
    {
        PcLine.Text = $"{_specs.CpuName} · {_specs.Cores} cores · {_specs.RamGB} GB RAM · {_specs.GpuNames} · " +
                      $"{_specs.VramGB} GB VRAM · {_tier} tier";
        SectionBox.ItemsSource = new object[] { "Tweaks", TweakTab.Services, TweakTab.Network, TweakTab.Advanced, TweakTab.Graphics };
        SectionBox.SelectedIndex = 0;
        GoalBox.ItemsSource = Enum.GetValues<Goal>();
        GoalBox.SelectedIndex = 0;
        PickTweaks();
        SectionBox.SelectionChanged += (_, _) => ShowTweaks();
        SearchBox.TextChanged += (_, _) => ShowTweaks();
        GoalBox.SelectionChanged += (_, _) => PickTweaks();
    }

    private void PickTweaks()
    {
        var goal = (Goal)GoalBox.SelectedItem;
        _tickedTweaks = [.. TweakPicker.Recommended(TweakCatalog.All, _tier, goal, _specs.IsLaptop),
                         .. GraphicsSetups.For(_vendor, goal)];
        ShowTweaks();
    }

    private void ShowTweaks()
    {
        var rows = SectionBox.SelectedItem is TweakTab tab
            ? TweakFilter.Apply(TweakCatalog.All, SearchBox.Text, tab)
            : TweakFilter.ApplyTabs(TweakCatalog.All, SearchBox.Text, TweakFilter.TweaksPageTabs);
        var otherTier = TweakPicker.OtherTier(TweakCatalog.All, _tier);
        TweakList.Children.Clear();
        foreach (var t in rows)
        {
            var marks = (ProAccess.IsPro(t) ? " · Pro" : "") + (_engine.IsApplied(t) ? " · applied" : "") +
                        (otherTier.Contains(t) ? $" · for {t.Tab} PCs" : "");
            TweakList.Children.Add(Row($"{t.Name}{marks}\n{t.Effect}\nTrade-off: {t.TradeOff}", _tickedTweaks, t.Id));
        }
    }

    private IEnumerable<Tweak> TickedTweaks() => TweakCatalog.All.Where(t => _tickedTweaks.Contains(t.Id));

    private void ApplyTweaks(object sender, RoutedEventArgs e)
    {
        var gate = _gate.Ensure(() => MessageBox.Show(this,
            "Windows couldn't make a restore point. Turn on System Protection for the system drive and try again?",
            "VelraRa", MessageBoxButton.YesNo) == MessageBoxResult.Yes);
        if (!gate.Unlocked) { TweakOutcome.Text = gate.Message; return; }
        var free = Licence().Access == Access.Free;
        var lines = TickedTweaks().Select(t => free && ProAccess.IsPro(t)
            ? $"{t.Name}: needs Pro."
            : $"{t.Name}: {_engine.Apply(t).Message}").ToList();
        TweakOutcome.Text = string.Join("\n", lines.Prepend(gate.Message));
        ShowTweaks();
    }

    private void UndoTweaks(object sender, RoutedEventArgs e)
    {
        TweakOutcome.Text = string.Join("\n", TickedTweaks().Select(t => $"{t.Name}: {_engine.Undo(t).Message}"));
        ShowTweaks();
    }
}
