/*
 * Keeps a JSON map on disk from tweak id to the serialized original value. The constructor loads
 * the file if it exists. If the JSON can't be parsed, it moves the file aside under a timestamped
 * name and sets LoadWarning. After that, every Save or Remove rewrites the whole map through
 * Flush, so the file always matches memory.
 */
using System.Text.Json;

namespace VelraRa.Core.Backup;

/// <summary>Originals kept on disk, keyed by tweak id. A crash can't lose a backup.</summary>
public class BackupStore
{
    public static string DefaultPath => AppPaths.File("backup.json");

    private readonly string _path;
    private readonly Dictionary<string, JsonElement> _items = new();
    public string? LoadWarning { get; }

    public BackupStore(string path)
    {
        _path = path;
        if (!File.Exists(path)) return;
        try
        {
            var dict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                       ?? new Dictionary<string, JsonElement>();
            foreach (var (k, v) in dict) _items[k] = v;
        }
        catch (JsonException)
        {
            // Unrecoverable. Keep the file for inspection rather than deleting it, and start fresh.
            var bad = Path.Combine(Path.GetDirectoryName(path)!, $"backup.corrupt-{DateTime.Now:yyyyMMdd-HHmmss}.json");
            File.Move(path, bad, overwrite: true);
            LoadWarning = $"VelraRa's saved settings file was damaged and could not be read. A copy was kept at {bad}. " +
                          $"If you had tweaks applied, use System Restore and pick the VelraRa restore point to undo them.";
        }
    }

    public bool Has(string id) => _items.ContainsKey(id);
    public IReadOnlyCollection<string> Ids => _items.Keys;

    public JsonElement? Get(string id) => _items.TryGetValue(id, out var v) ? v : null;

    public void Save(string id, object original)
    {
        // The runtime type is used, so properties of a derived type are serialized too. Saving an
        // id that already exists replaces its earlier original.
        _items[id] = JsonSerializer.SerializeToElement(original, original.GetType());
        Flush();
    }

    public void Remove(string id)
    {
        // Removing an unknown id changes nothing, so the file is left untouched.
        if (_items.Remove(id)) Flush();
    }

    private void Flush()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        // The map is written to a sibling .tmp file and then moved over the real one. A crash
        // partway through the write therefore leaves the previous file intact, not a half-written
        // one.
        var tmp = _path + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(_items, new JsonSerializerOptions { WriteIndented = true }));
        File.Move(tmp, _path, overwrite: true);
    }
}
