/*
 * Answers whether a process or service name is on a fixed protected list, using two
 * case-insensitive hash sets that are built once. Process lookups first drop a trailing .exe, so
 * steam.exe and Steam both match the steam entry. Service lookups try the full name and then the
 * part before its last underscore. The two sets are independent, so Audiosrv, which appears in
 * both, is protected by whichever check the caller runs.
 */
namespace VelraRa.Core.Boost;

/// <summary>
/// Things VelraRa will never pause or close on its own: Windows internals,
/// security tools, anything that syncs or updates in the background, or a game.
/// </summary>
public static class BoostSafety
{
    /// <summary>
    /// Entries are bare names without .exe, because Bare strips that suffix before the lookup.
    /// Names with spaces or dots, such as Memory Compression and NVDisplay.Container, are matched
    /// whole.
    /// </summary>
    static readonly HashSet<string> Processes = new(StringComparer.OrdinalIgnoreCase)
    {
        // Windows core
        "explorer", "svchost", "csrss", "winlogon", "wininit", "lsass", "lsaiso", "services", "smss",
        "dwm", "System", "Idle", "Registry", "Memory Compression", "sihost", "ctfmon", "fontdrvhost",
        "RuntimeBroker", "StartMenuExperienceHost", "ShellExperienceHost", "SearchHost", "SearchApp",
        "SearchIndexer", "TextInputHost", "conhost", "taskhostw", "audiodg", "spoolsv", "dllhost",
        "WmiPrvSE", "ApplicationFrameHost", "SystemSettings", "LockApp", "Taskmgr",
        // Security / updates
        "MsMpEng", "NisSrv", "SecurityHealthService", "SecurityHealthSystray", "smartscreen",
        "MpDefenderCoreService", "MsSense", "wuauclt", "UsoClient", "MoUsoCoreWorker", "TiWorker", "TrustedInstaller",
        // Anti-cheat — games need these running, always
        "vgc", "vgtray", "vgk", "EasyAntiCheat", "EasyAntiCheat_EOS", "EasyAntiCheat_Setup",
        "BEService", "BEService_x64", "BattlEye", "FACEIT", "faceitclient", "FaceitService", "EAAntiCheat.GameServiceLauncher",
        "EAAntiCheat.GameService", "mhyprot", "PnkBstrA", "PnkBstrB", "xigncode", "GameGuard", "nProtect",
        "ACE-Tray", "SGuard64",
        // Game launchers
        "steam", "steamwebhelper", "steamservice", "EpicGamesLauncher", "EpicWebHelper", "EpicOnlineServicesHost",
        "Battle.net", "Agent", "RiotClientServices", "RiotClientUx", "RiotClientUxRender", "RiotClientCrashHandler",
        "EADesktop", "EABackgroundService", "EALauncher", "Origin", "UbisoftConnect", "upc", "UplayWebCore",
        "XboxPcApp", "XboxApp", "GamingServices", "GamingServicesNet", "GameBar", "GameBarFTServer", "XboxGameBarWidgets",
        "GalaxyClient", "RockstarService", "Launcher", "SocialClubHelper",
        // GPU / audio / peripherals
        "nvcontainer", "NVDisplay.Container", "nvsphelper64", "NVIDIA Overlay", "NVIDIA Share", "NVIDIA app",
        "NVIDIA Web Helper", "RadeonSoftware", "AMDRSServ", "AMDRSSrcExt", "atieclxx", "atiesrxx", "amdow",
        "igfxEM", "IntelGraphicsSoftware", "RtkAudUService64", "NahimicSvc64", "NahimicSvc32", "Audiosrv",
        // Comms / capture
        "Discord", "obs64", "obs32", "obs",
        // VelraRa itself
        "VelraRa", "VelraRa.App",
    };

    /// <summary>
    /// No .exe handling applies here. Base names such as cbdhsvc and BluetoothUserService are
    /// listed once, and IsProtectedService also matches their underscore-suffixed instance names.
    /// </summary>
    static readonly HashSet<string> Services = new(StringComparer.OrdinalIgnoreCase)
    {
        "WinDefend", "mpssvc", "SecurityHealthService", "wscsvc", "BFE", "CryptSvc", "WdNisSvc", "Sense",
        "SgrmBroker", "wuauserv", "BITS", "UsoSvc", "WaaSMedicSvc", "DoSvc", "TrustedInstaller",
        "vgc", "vgk", "EasyAntiCheat", "EasyAntiCheat_EOS", "BEService", "FACEIT", "FACEITService", "EAAntiCheatService",
        "Steam Client Service", "EpicOnlineServices", "GamingServices", "GamingServicesNet", "XboxGipSvc",
        "XblAuthManager", "XblGameSave", "XboxNetApiSvc",
        "Audiosrv", "AudioEndpointBuilder", "NVDisplay.ContainerLocalSystem", "AMD External Events Utility",
        "RpcSs", "RpcEptMapper", "DcomLaunch", "Dhcp", "Dnscache", "nsi", "EventLog", "Schedule", "Winmgmt",
        "ProfSvc", "Themes", "PlugPlay", "Power", "LSM", "SamSs", "gpsvc", "ClipSVC", "AppXSvc", "LicenseManager",
        "InstallService", "TokenBroker", "wlidsvc", "SSDPSRV", "upnphost", "SysMain", // superfetch — loading apps is what we WANT preloaded
        "cbdhsvc", "BluetoothUserService", "CaptureService", "webthreatdefusersvc", "UdkUserSvc", "BcastDVRUserService",
        "NPSMSvc", "ConsentUxUserSvc", "CredentialEnrollmentManagerUserSvc", "camsvc",
        "iphlpsvc", "TabletInputService", "FontCache", "QWAVE", "hidserv", "WlanSvc", "Wcmsvc", "NgcSvc", "NgcCtnrSvc",
        "WbioSrvc", "RmSvc", "SENS", "StateRepository", "TimeBrokerSvc", "CoreMessagingRegistrar",
    };

    /// <summary>
    /// Removes one trailing .exe in any letter case. For example, steam.EXE gives steam, a.exe.exe
    /// gives a.exe, and .exe alone gives an empty string that matches no entry. A null name throws
    /// here, because EndsWith is called on it.
    /// </summary>
    static string Bare(string name) =>
        name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? name[..^4] : name;

    /// <summary>
    /// Nothing after an underscore is trimmed here, so BEService_x64 matches only because it is
    /// listed itself.
    /// </summary>
    public static bool IsProtectedProcess(string name) => Processes.Contains(Bare(name));

    /// <summary>
    /// The full name is tried first, so listed names that contain an underscore, such as
    /// EasyAntiCheat_EOS, match exactly. Otherwise i takes the index of the last underscore and
    /// must be above 0. For cbdhsvc_3a1f that index is 7, which gives cbdhsvc, a listed name. No
    /// underscore gives -1 and a leading underscore gives 0, and both fail before any slicing. A
    /// name like a_b_c is tested only as a_b.
    /// </summary>
    public static bool IsProtectedService(string name) =>
        Services.Contains(name) || (name.LastIndexOf('_') is var i and > 0 && Services.Contains(name[..i]));
}
