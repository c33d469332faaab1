using System.Text.Json;

namespace VelraRa.Core.Benchmarks;

// Past results, so a new number can be set against an earlier one.
public class BenchmarkStore
{
    private readonly string _path;
    public static string DefaultPath => AppPaths.File("benchmarks.json");
    private readonly List<BenchmarkResult> _all = new();

    public BenchmarkStore(string path)
    {
        _path = path;
        try
        {
            // A missing file means no history yet and starts an empty list.
            if (File.Exists(path))
                _all.AddRange(JsonSerializer.Deserialize<List<BenchmarkResult>>(File.ReadAllText(path)) ?? []);
        }
        catch (JsonException) { /* a corrupt list is a lost list, not a thrown exception */ }
    }

    public IReadOnlyList<BenchmarkResult> All => _all;

    public void Add(BenchmarkResult r)
    {
        _all.Add(r);
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        // The whole list is rewritten on every add, so the file always holds every result added so
        // far.
        File.WriteAllText(_path, JsonSerializer.Serialize(_all, new JsonSerializerOptions { WriteIndented = true }));
    }

    // The latest run before `r` of the same game, to put the new number next to.
    public BenchmarkResult? PreviousRun(BenchmarkResult r)
        => _all.Where(x => x.Game == r.Game && x.When < r.When)
               .OrderByDescending(x => x.When)
               .FirstOrDefault();
}
