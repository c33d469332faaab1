/*
 * Reads and writes the app's preferences as JSON at one path. Loading gives the defaults when the
 * file is missing, malformed, or deserializes to null, and saving creates the folder first and
 * then overwrites the whole file.
 */
using System.Text.Json;

namespace VelraRa.Core.Settings;

/// <summary>App preferences.</summary>
public record AppSettings(string ThemeId, bool BoostDeep = false)
{
    public static AppSettings Defaults => new(ThemeCatalog.Default.Id);
}

/// <summary>settings.json on disk. A broken file gives you the defaults, no crash.</summary>
public class SettingsStore(string path)
{
    public static string DefaultPath => VelraRa.Core.AppPaths.File("settings.json");

    public AppSettings Load()
    {
        try
        {
            // A file holding just the JSON literal null deserializes to null, so the ?? falls back
            // to the defaults.
            return !File.Exists(path)
                ? AppSettings.Defaults
                : JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path)) ?? AppSettings.Defaults;
        }
        catch (JsonException)
        {
            // Only JSON parse errors are caught here, so an I/O failure while reading still
            // propagates to the caller.
            return AppSettings.Defaults;
        }
    }

    public void Save(AppSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(settings));
    }
}
