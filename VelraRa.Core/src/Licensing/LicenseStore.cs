/*
 * Saves one LicenseFile as JSON at a fixed path and loads it back. Load returns an empty record
 * when the file is missing, deserializes to null, or is not valid JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelraRa.Core.Licensing;

/// <summary>What one machine knows about itself.</summary>
public record LicenseFile(string? Token, string? Key) { public static readonly LicenseFile Empty = new(null, null); }

public class LicenseStore
{
    private readonly string _path;
    public LicenseStore(string path) => _path = path;

    public static string DefaultPath => AppPaths.File("license.json");

    public LicenseFile Load()
    {
        try
        {
            return !File.Exists(_path)
                ? LicenseFile.Empty
                : JsonSerializer.Deserialize<LicenseFile>(File.ReadAllText(_path)) ?? LicenseFile.Empty;
        }
        catch (JsonException) { return LicenseFile.Empty; }
    }

    public void Save(LicenseFile f)
    {
        // Creates the parent folder first so the first save succeeds, and any existing file is
        // overwritten.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(f));
    }
}
