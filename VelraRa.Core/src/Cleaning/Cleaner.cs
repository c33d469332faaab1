using System.Globalization;

namespace VelraRa.Core.Cleaning;

/// <summary>One folder to clean, and which of its files count as junk.</summary>
/// <param name="Folder">Full path of the folder.</param>
/// <param name="Pattern">Only files whose name matches this are touched ("*" = any file).</param>
/// <param name="Recursive">Whether to look inside subfolders too.</param>
public record CleanLocation(string Folder, string Pattern, bool Recursive);

/// <summary>Something that can be cleaned, described in plain words.</summary>
/// <param name="Id">Short id, used on the command line e.g. "thumbs".</param>
/// <param name="Name">Plain English name e.g. "Thumbnail cache".</param>
/// <param name="Description">One plain sentence on what it is and that it is safe.</param>
/// <param name="Locations">The folders (and files in them) this target cleans.</param>
public record CleanTarget(string Id, string Name, string Description, IReadOnlyList<CleanLocation> Locations);

/// <summary>What a target holds before anything is cleaned.</summary>
/// <param name="Bytes">Total size.</param>
/// <param name="Files">How many files.</param>
public record CleanSize(long Bytes, int Files);

/// <summary>What a clean freed.</summary>
/// <param name="FreedBytes">Bytes actually recovered.</param>
/// <param name="Deleted">Files removed.</param>
/// <param name="Skipped">Files in use or locked, left alone willingly.</param>
public record CleanResult(long FreedBytes, int Deleted, int Skipped);

/// <summary>Deletes files and the empty subfolders they leave, and skips anything in use. Every target can be explained in one sentence.</summary>
public static class Cleaner
{
    // All inside this user's or the machine's own folders: nothing here can reach
    // outside what is already owned. Resolved from the environment, so it works wherever Windows sits.
    private static string Env(string name) => Environment.GetEnvironmentVariable(name) ?? "";
    /// <summary>
    /// Falls back to the usual Windows folder when SystemRoot is unset or empty, so the paths never
    /// become relative.
    /// </summary>
    private static string Win => Env("SystemRoot") is { Length: > 0 } w ? w : @"C:\Windows";
    private static string Local => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    private static string ProgramData => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

    /// <summary>Everything that can be cleaned, by plain name.</summary>
    public static IReadOnlyList<CleanTarget> Targets { get; } =
    [
        new("usertemp", "Temporary files", "Leftovers apps and installers leave behind.",
            [new CleanLocation(Path.GetTempPath().TrimEnd('\\'), "*", Recursive: true)]),
        new("wintemp", "Windows temporary files", "Leftovers in Windows' own temp folder.",
            [new CleanLocation(Path.Combine(Win, "Temp"), "*", Recursive: true)]),
        new("crash", "Crash reports and dumps", "Old crash reports and memory dumps from apps and Windows.",
            [new CleanLocation(Path.Combine(Local, "CrashDumps"), "*", Recursive: true),
             new CleanLocation(Path.Combine(Win, "Minidump"), "*.dmp", Recursive: false),
             new CleanLocation(Win, "MEMORY.DMP", Recursive: false),
             new CleanLocation(Path.Combine(ProgramData, @"Microsoft\Windows\WER\ReportArchive"), "*", Recursive: true),
             new CleanLocation(Path.Combine(ProgramData, @"Microsoft\Windows\WER\ReportQueue"), "*", Recursive: true)]),
        new("thumbs", "Thumbnail cache", "Saved previews of pictures and videos. Windows rebuilds them when needed.",
            [new CleanLocation(Path.Combine(Local, @"Microsoft\Windows\Explorer"), "thumbcache_*.db", Recursive: false)]),
    ];

    /// <summary>Counts what a target holds at the moment.</summary>
    public static CleanSize Measure(CleanTarget target, DateTime olderThan)
    {
        // Measure shares Walk with Clean, so the same pattern, age and link rules decide what is
        // counted and what is deleted.
        long bytes = 0; int files = 0;
        foreach (var loc in target.Locations)
            Walk(new DirectoryInfo(loc.Folder), loc, olderThan,
                onFile: f => { bytes += f.Length; files++; }, afterSubdir: null);
        return new CleanSize(bytes, files);
    }

    /// <summary>
    /// Deletes a target's qualifying files; files in use or locked are left alone and counted as skipped.
    /// </summary>
    public static CleanResult Clean(CleanTarget target, DateTime olderThan)
    {
        // Skipped counts only files whose delete failed as in use or denied; files filtered out by
        // pattern or age are not counted anywhere.
        long freed = 0; int deleted = 0, skipped = 0;
        foreach (var loc in target.Locations)
            Walk(new DirectoryInfo(loc.Folder), loc, olderThan,
                onFile: f =>
                {
                    try
                    {
                        // Read before the delete, since the length cannot be read once the file is
                        // gone; a failed delete adds nothing to the freed total.
                        var size = f.Length;
                        // The update cache marks its own files read-only; a readonly file still deletes (being
                        // read-only is not being locked), but free it first rather than lean on that quirk.
                        if (f.IsReadOnly) f.IsReadOnly = false;
                        f.Delete();
                        // Counted only after Delete returns, so the freed total and the deleted
                        // count match files really removed.
                        freed += size; deleted++;
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { skipped++; }
                },
                // Empty subfolders left behind are removed too; the location's own folder is kept.
                afterSubdir: dir =>
                {
                    // A folder that still holds a skipped file, or gained one meanwhile, is not
                    // empty and is left in place.
                    try { if (!dir.EnumerateFileSystemInfos().Any()) dir.Delete(); }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { /* still in use, left */ }
                });
        return new CleanResult(freed, deleted, skipped);
    }

    private static void Walk(DirectoryInfo dir, CleanLocation loc, DateTime olderThan,
        Action<FileInfo> onFile, Action<DirectoryInfo>? afterSubdir)
    {
        IEnumerable<FileSystemInfo> items;
        // The listing is materialized with ToList so the files deleted during the loop do not
        // change the enumeration underneath it; a folder that vanishes or is denied is simply
        // skipped.
        try { if (!dir.Exists) return; items = dir.EnumerateFileSystemInfos().ToList(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return; }

        foreach (var item in items)
        {
            // Checked before the type switch, so a linked folder is never recursed into and a
            // linked file is never measured or deleted.
            if (item.Attributes.HasFlag(FileAttributes.ReparsePoint)) continue; // never follow a link out
            switch (item)
            {
                case FileInfo f:
                    // Pattern and age are both tested on the file only; subfolders are entered
                    // whatever their name or age when the location is recursive.
                    if (System.IO.Enumeration.FileSystemName.MatchesSimpleExpression(loc.Pattern, f.Name)
                        && f.LastWriteTime < olderThan)
                        onFile(f);
                    break;
                // With Recursive false, subfolders fall through the switch and are neither walked
                // nor removed.
                case DirectoryInfo d when loc.Recursive:
                    Walk(d, loc, olderThan, onFile, afterSubdir);
                    // Runs only after the recursive walk has emptied the subfolder, so a folder is
                    // removed only once its contents have gone; the top folder is never passed
                    // here.
                    afterSubdir?.Invoke(d);
                    break;
            }
        }
    }

    /// <summary>Size in MB, or in GB from one gigabyte up.</summary>
    public static string FormatSize(long bytes) => bytes < 1024L * 1024 * 1024
        ? (bytes / 1048576.0).ToString("0.#", CultureInfo.InvariantCulture) + " MB"
        : (bytes / 1073741824.0).ToString("0.#", CultureInfo.InvariantCulture) + " GB";
}
