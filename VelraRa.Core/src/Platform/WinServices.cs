/*
 * Queries, starts, stops and reconfigures Windows services. Status and start type come from
 * ServiceController, and the delayed flag comes from the service's registry key through the
 * injected IRegistry. Start-type changes go through advapi32 service-manager calls, with both
 * handles closed in nested finally blocks. Stop and Start wait up to 30 seconds for the target
 * state.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace VelraRa.Core.Platform;

/// <summary>
/// IServices over the Windows service manager. Start modes are changed in the service manager
/// itself, so they take effect at once; the delayed flag is read from the service's key.
/// </summary>
public class WinServices(IRegistry registry) : IServices
{
    private const string ServicesKey = @"HKLM\SYSTEM\CurrentControlSet\Services";
    /// <summary>
    /// When this runs out, WaitForStatus throws a timeout exception to the caller.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    /// <summary>Windows creates each per-user instance ("CDPUserSvc_1a2b3") as a key of its own here.</summary>
    public IReadOnlyList<string> Find(string prefix) =>
        [.. registry.SubKeys(ServicesKey).Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))];

    public ServiceState? Get(string name)
    {
        using var sc = new ServiceController(name);
        try
        {
            // Any start type other than Disabled or Manual, such as Boot or System, is reported as
            // Automatic.
            var mode = sc.StartType switch
            {
                ServiceStartMode.Disabled => StartMode.Disabled,
                ServiceStartMode.Manual => StartMode.Manual,
                _ => StartMode.Automatic,
            };
            // True only when the value exists and its text is exactly "1". A DWORD reaches here as
            // decimal text through SavedValue.
            var delayed = registry.Read(ServicesKey + "\\" + name, "DelayedAutostart") is { Existed: true, Text: "1" };
            return new ServiceState(mode, delayed, sc.Status == ServiceControllerStatus.Running);
        }
        // The service manager has no service of that name.
        catch (InvalidOperationException) { return null; }
    }

    public void Stop(string name)
    {
        using var sc = new ServiceController(name);
        // An already stopped service returns at once. Any other state calls Stop and then waits.
        if (sc.Status == ServiceControllerStatus.Stopped) return;
        sc.Stop();
        sc.WaitForStatus(ServiceControllerStatus.Stopped, Wait);
    }

    public void Start(string name)
    {
        using var sc = new ServiceController(name);
        // An already running service returns at once, without waiting.
        if (sc.Status == ServiceControllerStatus.Running) return;
        sc.Start();
        sc.WaitForStatus(ServiceControllerStatus.Running, Wait);
    }

    public void SetStart(string name, StartMode mode, bool delayed)
    {
        // Connect access is enough to open a service by name; the change-config right is asked for
        // on the service handle.
        var scm = OpenSCManager(null, null, ScManagerConnect);
        if (scm == 0) throw Failed("open the service manager");
        try
        {
            var svc = OpenService(scm, name, ServiceChangeConfig);
            if (svc == 0) throw Failed($"open the service {name}");
            try
            {
                // 2, 3 and 4 are the Win32 auto, demand and disabled start types, and any other
                // mode maps to disabled.
                uint start = mode switch { StartMode.Automatic => 2, StartMode.Manual => 3, _ => 4 };
                // NoChange keeps the service type and error control as they are, and the null
                // strings and zero tag leave those fields unchanged.
                if (!ChangeServiceConfig(svc, NoChange, start, NoChange, null, null, 0, null, null, null, null))
                    throw Failed($"change how {name} starts");
                // The delayed flag only means something for an automatic start.
                var flag = delayed ? 1 : 0;
                // For Manual or Disabled the delayed flag is not written, so whatever delayed
                // setting the service had stays in its config.
                if (mode == StartMode.Automatic && !ChangeServiceConfig2(svc, DelayedAutoStartInfo, ref flag))
                    throw Failed($"change the delayed start of {name}");
            }
            finally { CloseServiceHandle(svc); }
        }
        finally { CloseServiceHandle(scm); }
    }

    /// <summary>
    /// This is valid because every import is declared with SetLastError and this runs right after
    /// the failed call.
    /// </summary>
    private static Win32Exception Failed(string what)
    {
        var code = Marshal.GetLastWin32Error();
        return new Win32Exception(code, $"Windows couldn't {what} (code {code}).");
    }

    /// <summary>
    /// NoChange is SERVICE_NO_CHANGE, and info level 3 is SERVICE_CONFIG_DELAYED_AUTO_START_INFO.
    /// </summary>
    private const uint NoChange = 0xFFFFFFFF, ScManagerConnect = 0x1, ServiceChangeConfig = 0x2, DelayedAutoStartInfo = 3;

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "OpenSCManagerW")]
    private static extern nint OpenSCManager(string? machine, string? database, uint access);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "OpenServiceW")]
    private static extern nint OpenService(nint scm, string name, uint access);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "ChangeServiceConfigW")]
    private static extern bool ChangeServiceConfig(nint service, uint type, uint start, uint errorControl,
        string? binaryPath, string? loadOrderGroup, nint tagId, string? dependencies, string? account,
        string? password, string? displayName);

    // SERVICE_DELAYED_AUTO_START_INFO is a single BOOL.
    [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "ChangeServiceConfig2W")]
    private static extern bool ChangeServiceConfig2(nint service, uint infoLevel, ref int info);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool CloseServiceHandle(nint handle);
}
