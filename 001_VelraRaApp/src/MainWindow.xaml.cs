using System.Windows;
using VelraRa.Core.Settings;

namespace VelraRa.App;

public partial class MainWindow : Window
{
    private readonly SettingsStore _settingsStore;
    private AppSettings _settings;

    public MainWindow(SettingsStore settingsStore, AppSettings settings)
    {
        InitializeComponent();
        _settingsStore = settingsStore;
        _settings = settings;
    }
}
