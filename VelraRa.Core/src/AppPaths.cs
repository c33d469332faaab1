namespace VelraRa.Core;

/// <summary>
/// Where VelraRa keeps its own files. Data moved from %LOCALAPPDATA%\VelraRa to
/// %LOCALAPPDATA%\"VelraRa Data" — a folder of its own, parallel to the install, so the
/// installer never touches it: installing, updating or uninstalling VelraRa can't wipe the
/// restore point / license / history. Old installs are migrated on first run.
/// </summary>
public static class AppPaths
{
    public static string Local =>
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    public static string DataDir => Path.Combine(Local, "VelraRa Data");

    /// <summary>
    /// Kept only as the source for the one-time migration into DataDir.
    /// </summary>
    public static string OldDataDir => Path.Combine(Local, "VelraRa");

    /// <summary>
    /// All of VelraRa's own flat files resolve here, under DataDir and never under OldDataDir.
    /// </summary>
    public static string File(string name) => Path.Combine(DataDir, name);

    /// <summary>
    /// Flat files VelraRa writes directly in its data folder (backup.json, license.json, …). The
    /// backup/, logs/, downloads/ and browser-data/ subfolders and the Edge-user-data folders are
    /// never touched by the migrations below, so they are never lost.
    /// </summary>
    private static readonly string[] OwnFiles =
        ["backup.json", "license.json", "settings.json", "benchmarks.json"];

    /// <summary>
    /// Rescue data orphaned by a rollback-then-fresh-install. `--rollback` restored the OLD install,
    /// whose startup re-created the old "VelraRa" folder empty — then the newest installer wrote its
    /// load to "VelraRa Data". Both folders then existed together, and <see cref="MigrateFrom"/> (which
    /// only copies when the FILE is missing) could no longer reach the old one. This copies any of
    /// the backup/license/etc found in the leftover "VelraRa.*" rollback folders that the new data
    /// folder doesn't already have — so the newest data wins, never an older snapshot. The leftover
    /// folders are left in place (the user can remove them); only files are copied, nothing deleted.
    /// Returns what was recovered. Directories are injectable so this is testable.
    /// </summary>
    public static IReadOnlyList<string> RecoverFromRollback(string localDir, string dataDir)
    {
        var recovered = new List<string>();
        // A missing Local folder means there is nothing to recover, so the empty list is returned
        // rather than letting GetDirectories throw.
        if (!Directory.Exists(localDir)) return recovered;
        // Newest rollback folder first.
        foreach (var rollback in new DirectoryInfo(localDir).GetDirectories("VelraRa.*")
                     .OrderByDescending(d => d.LastWriteTime))
        {
            // Folders are walked newest first and a file is only copied while the target is
            // absent, so the first folder holding a file wins and older snapshots never overwrite
            // it.
            foreach (var name in OwnFiles)
            {
                var source = Path.Combine(rollback.FullName, name);
                var target = Path.Combine(dataDir, name);
                // The existence check and the copy are not atomic; if the target appears in
                // between, Copy throws IOException, which the catch below treats like a file in
                // use.
                if (System.IO.File.Exists(source) && !System.IO.File.Exists(target))
                {
                    try
                    {
                        // Created lazily so the data folder only appears once something is
                        // actually recovered.
                        Directory.CreateDirectory(dataDir);
                        System.IO.File.Copy(source, target);
                        // Entries read like "VelraRa.old\license.json": the rollback folder name,
                        // then the file.
                        recovered.Add($"{rollback.Name}\\{name}");
                    }
                    catch (IOException) { /* this file is in use — recover on the next launch */ }
                    catch (UnauthorizedAccessException) { }
                }
            }
        }
        return recovered;
    }

    /// <summary>
    /// One-time move of VelraRa's own files from the old data folder into the new one. Only touches
    /// files the new folder doesn't already have; a file still in use is left for the next launch.
    /// </summary>
    public static void MigrateFrom(string oldDir, string newDir)
    {
        if (!Directory.Exists(oldDir)) return;
        foreach (var name in OwnFiles)
        {
            var source = Path.Combine(oldDir, name);
            var target = Path.Combine(newDir, name);
            if (System.IO.File.Exists(source) && !System.IO.File.Exists(target))
            {
                // Move rather than copy, so a file migrated once is gone from the old folder and
                // the next launch skips it; a failed move leaves the source for a later retry.
                try { Directory.CreateDirectory(newDir); System.IO.File.Move(source, target); }
                catch (IOException) { /* still in use — migrate on the next launch */ }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}
