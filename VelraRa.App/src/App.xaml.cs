using System.Windows;
using VelraRa.Core.Settings;

namespace VelraRa.App;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var store = new SettingsStore(SettingsStore.DefaultPath);
        var settings = store.Load();
        // The theme's brushes go in before the window, which takes them by DynamicResource.
        ThemeManager.Apply(ThemeCatalog.Find(settings.ThemeId));
        var window = new MainWindow(store, settings);
        ThemeManager.DarkTitleBar(window);
        window.Show();
    }
}
