using System.Diagnostics;

namespace VelraRa.Core.Benchmarks;

// Runs the bundled PresentMon while you play, then leaves.
//
// It takes --timed, --output_file and --terminate_after_timed, and stops on its own, so there
// is no ETW session left behind and nothing to tear down. A recorder that could not be told to
// quit would be one that survived the app, which is exactly what the cleanup guarantee rules out.
public class PresentMonRecorder
{
    private readonly string _exe;
    /// <summary>
    /// The fixed session name lets Stop end exactly the session that RecordAsync started.
    /// </summary>
    private const string Session = "VelraRa";

    public PresentMonRecorder(string exePath) => _exe = exePath;

    // --stop_existing_session clears a session an earlier run left behind, which would otherwise
    // fail with "Error starting ETW session. Already running".
    public static string Arguments(string outputCsv, int seconds, int delaySeconds)
        => $"--output_file \"{outputCsv}\" --timed {seconds} --delay {delaySeconds} --terminate_after_timed " +
           $"--stop_existing_session --session_name {Session} --no_console_stats --v1_metrics " +
           // Not a game: the app itself.
           $"--exclude VelraRa.App.exe";

    public async Task<string> RecordAsync(int seconds, int delaySeconds, CancellationToken cancel)
    {
        if (!File.Exists(_exe))
            throw new InvalidOperationException("VelraRa's benchmark tool is missing. Reinstall VelraRa.");

        // A fresh GUID in the name keeps concurrent or leftover recordings from colliding.
        var csv = Path.Combine(Path.GetTempPath(), "VelraRa-bench-" + Guid.NewGuid().ToString("N") + ".csv");

        using var p = Process.Start(new ProcessStartInfo(_exe, Arguments(csv, seconds, delaySeconds))
        {
            CreateNoWindow = true, UseShellExecute = false,
            RedirectStandardError = true, RedirectStandardOutput = true,
        })!;

        try
        {
            // Standard error and output are read while the process runs, so a full pipe buffer
            // can't stall PresentMon before it exits.
            var err = p.StandardError.ReadToEndAsync(cancel);
            _ = p.StandardOutput.ReadToEndAsync(cancel);

            await p.WaitForExitAsync(cancel);

            if (p.ExitCode != 0 || !File.Exists(csv))
                throw new InvalidOperationException($"The recording couldn't start (code {p.ExitCode}). {(await err).Trim()}");

            // The file is read with no token, since once the process has exited the data is
            // complete and cancelling now would discard it.
            return await File.ReadAllTextAsync(csv, CancellationToken.None);
        }
        catch (OperationCanceledException)
        {
            // Cancelled: stop the recorder and its session
            try { p.Kill(); } catch { }
            // Killing the process can leave its ETW session running; Stop asks PresentMon to end
            // that session by name.
            Stop();
            throw;
        }
        finally
        {
            // The temporary CSV is removed on success, failure and cancel alike; only the returned
            // text outlives the call.
            try { File.Delete(csv); } catch { }
        }
    }

    private void Stop()
    {
        try
        {
            using var q = Process.Start(new ProcessStartInfo(_exe, $"--terminate_existing_session --session_name {Session}")
                { CreateNoWindow = true, UseShellExecute = false });
            // Waits at most 5 seconds so cancelling can't hang on the stop helper.
            q?.WaitForExit(5000);
        }
        catch { }
    }
}
