namespace VelraRa.Core;

/// <summary>
/// Append-only diagnostic log (%LOCALAPPDATA%\VelraRa Data\velrara.log). Every thread's finally-branch
/// swallows exceptions, so without this there's nothing to read when something goes wrong on a
/// user's machine. Rotates at 512 KB so a chatty session can't grow it without bound.
/// </summary>
public static class Log
{
    public static bool Enabled { get; set; } = true;

    private static readonly object Gate = new();

    public static string Path => AppPaths.File("velrara.log");

    public static void Write(string message)
    {
        if (!Enabled) return;
        try
        {
            // One lock around the size check, delete and append keeps two threads from rotating at
            // once or interleaving partial lines.
            lock (Gate)
            {
                Directory.CreateDirectory(AppPaths.DataDir);
                var info = new FileInfo(Path);
                // Rotation drops the whole file instead of trimming it, so the log restarts empty
                // once it passes 524,288 bytes (512 × 1024).
                if (info.Exists && info.Length > 512 * 1024) info.Delete();
                File.AppendAllText(Path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
        }
        catch { /* logging must never break a tweak run */ }
    }
}
