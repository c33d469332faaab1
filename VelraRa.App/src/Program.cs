/*
 * Checks whether the process holds the administrator role and, if not, relaunches itself elevated
 * and exits. Once elevated, it migrates data from the old folder, restores files after an update
 * rollback and logs what the data folder holds. It then starts the WPF app with handlers that log
 * unhandled errors. Velopack runs first, ahead of the elevation check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Security.Principal;
using VelraRa.Core;
using Velopack;

namespace VelraRa.App;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Runs before the elevation check so Velopack's install and update hooks are handled in
        // the first, unelevated launch too.
        VelopackApp.Build().Run();
        Log.Write($"start v{typeof(Program).Assembly.GetName().Version} admin={IsAdmin()} exe={Environment.ProcessPath} args={args.Length}");
        if (!IsAdmin())
        {
            try
            {
                // Relaunch the same exe through the shell so Windows shows the elevation prompt;
                // the arguments go as a list, so each is escaped and passed on unchanged.
                var psi = new ProcessStartInfo(Environment.ProcessPath!)
                {
                    UseShellExecute = true,
                    Verb = "runas",
                };
                foreach (var a in args) psi.ArgumentList.Add(a);
                Process.Start(psi);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Process.Start with the runas verb throws Win32Exception when the user declines
                // the elevation prompt, so that case ends here with an explanation.
                MessageBox.Show(
                    "VelraRa needs administrator permission to change Windows settings safely.\n\n" +
                    "Open VelraRa again and click Yes when Windows asks.",
                    "VelraRa");
            }
            // The unelevated process always exits here, whether or not the relaunch started; only
            // the elevated copy goes on.
            return;
        }
        // migrate then recover: if a previous update rolled back, restore pre-update data first
        AppPaths.MigrateFrom(AppPaths.OldDataDir, AppPaths.DataDir);
        foreach (var f in AppPaths.RecoverFromRollback(AppPaths.Local, AppPaths.DataDir)) Log.Write("recovered " + f);
        // Only file names are logged, and a missing data folder logs an empty list instead of
        // throwing.
        Log.Write("data files: " + string.Join(", ", Directory.Exists(AppPaths.DataDir)
            ? Directory.GetFiles(AppPaths.DataDir).Select(Path.GetFileName)
            : Array.Empty<string>()));
        var app = new App();
        // These handlers only log; e.Handled is not set, so an unhandled UI exception still ends
        // the app.
        app.DispatcherUnhandledException += (_, e) => Log.Write("UI error: " + e.Exception);
        TaskScheduler.UnobservedTaskException += (_, e) => Log.Write("Task error: " + e.Exception);
        app.InitializeComponent();
        app.Run();
    }

    /// <summary>
    /// Under UAC, an administrator's unelevated token is filtered, so this returns false until the
    /// process runs elevated.
    /// </summary>
    private static bool IsAdmin() =>
        new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
}
