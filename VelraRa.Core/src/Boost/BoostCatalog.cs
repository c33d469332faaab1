/*
 * Holds the fixed lists of background apps and Windows services that a boost can offer, each
 * pairing a readable label with the names it covers. Apps groups one or more process names under a
 * single label. Services maps each label to exactly one service name. Both lists are built once by
 * static initializers and exposed as getter-only IReadOnlyList properties, so the properties
 * themselves cannot be reassigned. Some labels, such as Edge updater and Google updater, appear in
 * both lists, so a label alone does not tell an app entry from a service entry.
 */
namespace VelraRa.Core.Boost;

/// <summary>
/// Only data lives here: there are no methods, and nothing in this class checks its entries against
/// BoostSafety's protected names. Only the first four Apps entries pass Optional: true; every later
/// one takes BoostApp's default for that parameter. Many entries list several process names. Phone
/// Link lists four, and the two Adobe entries list six each. Some names contain spaces or dots,
/// such as Creative Cloud Helper and OneDrive.Sync.Service, and they are written exactly as they
/// are to be compared.
/// </summary>
public static class BoostCatalog
{
    // Match against process/service *names*, lower-cased, .exe optional.
    public static IReadOnlyList<BoostApp> Apps { get; } = new[]
    {
        new BoostApp("OneDrive", new[] { "OneDrive", "FileCoAuth", "OneDrive.Sync.Service", "Microsoft.SharePoint" }, Optional: true),
        new BoostApp("Microsoft Teams", new[] { "ms-teams", "Teams", "msteamsupdate" }, Optional: true),
        new BoostApp("Dropbox", new[] { "Dropbox", "DropboxUpdate" }, Optional: true),
        new BoostApp("Google Drive", new[] { "GoogleDriveFS" }, Optional: true),
        // Safe defaults — prompted, off by default so nothing you use gets closed silently.
        new BoostApp("Phone Link", new[] { "PhoneExperienceHost", "YourPhone", "CrossDeviceService", "CrossDeviceResume" }),
        new BoostApp("Widgets", new[] { "Widgets", "WidgetService", "WidgetBoard" }),
        new BoostApp("Edge in the background", new[] { "msedge" }),
        new BoostApp("Outlook and Mail in the background", new[] { "olk", "HxOutlook", "HxTsr", "HxCalendarAppImm" }),
        new BoostApp("Microsoft Store in the background", new[] { "WinStore.App" }),
        new BoostApp("Cortana", new[] { "Cortana" }),
        new BoostApp("Copilot", new[] { "M365Copilot", "Copilot" }),
        new BoostApp("Skype", new[] { "Skype", "SkypeApp", "SkypeBridge", "SkypeBackgroundHost" }),
        new BoostApp("Photos in the background", new[] { "Microsoft.Photos", "Photos" }),
        new BoostApp("Clipchamp", new[] { "Clipchamp" }),
        new BoostApp("Media Player in the background", new[] { "Microsoft.Media.Player" }),
        new BoostApp("Adobe Creative Cloud (background)", new[] { "Creative Cloud", "CoreSync", "Adobe Desktop Service", "AdobeIPCBroker", "CCLibrary", "Creative Cloud Helper" }),
        new BoostApp("Adobe updater and helpers", new[] { "AdobeARM", "CCXProcess", "AdobeCollabSync", "AdobeNotificationClient", "acrotray", "AdobeUpdateService" }),
        new BoostApp("Google updater", new[] { "GoogleUpdate", "GoogleCrashHandler", "GoogleCrashHandler64" }),
        new BoostApp("Edge updater", new[] { "MicrosoftEdgeUpdate" }),
        new BoostApp("Other browser updaters", new[] { "BraveUpdate", "opera_autoupdate" }),
        new BoostApp("Java updater", new[] { "jusched", "jucheck" }),
    };

    /// <summary>
    /// Each entry names a single service key, not a display name. The list falls into three groups
    /// in this order. The first 28 entries set DisableAfter to false by name. The next 12 pass two
    /// positional booleans, true and true, after the service key, and several of their names end in
    /// UserSvc or UserService. The last 15 pass true and false. Service keys are written as Windows
    /// knows them, with dots kept whole, as in diagnosticshub.standardcollector.service. Paired
    /// updater keys such as edgeupdate and edgeupdatem are separate entries, so each is listed and
    /// offered on its own.
    /// </summary>
    public static IReadOnlyList<BoostService> Services { get; } = new[]
    {
        // Opt-in, off by default — each one is a trade-off, not free performance.
        new BoostService("Search indexing", "WSearch", DisableAfter: false),
        new BoostService("Printing", "Spooler", DisableAfter: false),
        new BoostService("Scanners and cameras (image import)", "stisvc", DisableAfter: false),
        new BoostService("Usage data sent to Microsoft", "DiagTrack", DisableAfter: false),
        new BoostService("Error reporting", "WerSvc", DisableAfter: false),
        new BoostService("Problem diagnostics", "DPS", DisableAfter: false),
        new BoostService("Diagnostic helper", "WdiServiceHost", DisableAfter: false),
        new BoostService("Diagnostic system helper", "WdiSystemHost", DisableAfter: false),
        new BoostService("Program compatibility checks", "PcaSvc", DisableAfter: false),
        new BoostService("Shortcut link tracking", "TrkWks", DisableAfter: false),
        new BoostService("Offline maps", "MapsBroker", DisableAfter: false),
        new BoostService("Location", "lfsvc", DisableAfter: false),
        new BoostService("Phone calls through your PC", "PhoneSvc", DisableAfter: false),
        new BoostService("Wallet and payments", "WalletService", DisableAfter: false),
        new BoostService("NFC payments", "SEMgrSvc", DisableAfter: false),
        new BoostService("Media sharing to other devices", "WMPNetworkSvc", DisableAfter: false),
        new BoostService("Windows Insider", "wisvc", DisableAfter: false),
        // Store display demo mode — a shop-window setting, irrelevant on a home PC.
        new BoostService("Store demo mode", "RetailDemo", DisableAfter: false),
        // Fax — not used outside niche business setups.
        new BoostService("Fax", "Fax", DisableAfter: false),
        // Vendor auto-updaters — safe to pause; the app updates on its own schedule.
        new BoostService("Edge updater", "edgeupdate", DisableAfter: false),
        new BoostService("Edge updater (scheduled)", "edgeupdatem", DisableAfter: false),
        new BoostService("Google updater", "gupdate", DisableAfter: false),
        new BoostService("Google updater (scheduled)", "gupdatem", DisableAfter: false),
        new BoostService("Firefox updater", "MozillaMaintenance", DisableAfter: false),
        new BoostService("Brave updater", "brave", DisableAfter: false),
        new BoostService("Brave updater (scheduled)", "bravem", DisableAfter: false),
        new BoostService("Adobe updater", "AdobeARMservice", DisableAfter: false),
        new BoostService("Adobe Creative Cloud updater", "AdobeUpdateService", DisableAfter: false),
        new BoostService("Mail, calendar and contacts sync", "OneSyncSvc", true, true),
        new BoostService("Contacts indexing", "PimIndexMaintenanceSvc", true, true),
        new BoostService("Mail and contacts data", "UnistoreSvc", true, true),
        new BoostService("User data access for apps", "UserDataSvc", true, true),
        new BoostService("Text messaging", "MessagingService", true, true),
        new BoostService("Nearby sharing and phone connection", "CDPUserSvc", true, true),
        new BoostService("Pop-up notifications", "WpnUserService", true, true),
        new BoostService("Device pairing pop-ups", "DevicesFlowUserSvc", true, true),
        new BoostService("Print helper", "PrintWorkflowUserSvc", true, true),
        new BoostService("Voice assistant activation", "AarSvc", true, true),
        new BoostService("Linux file sharing (WSL)", "P9RdrService", true, true),
        new BoostService("Pen helper", "PenService", true, true),
        new BoostService("Connected devices", "CDPSvc", true, false),
        new BoostService("System notifications", "WpnService", true, false),
        new BoostService("AutoPlay for USB drives and discs", "ShellHWDetection", true, false),
        new BoostService("Data usage meter", "DusmSvc", true, false),
        new BoostService("Old network name lookup (NetBIOS)", "lmhosts", true, false),
        new BoostService("New network device setup", "NcdAutoSetup", true, false),
        new BoostService("Mixed reality data", "SharedRealitySvc", true, false),
        new BoostService("Phone line support", "TapiSrv", true, false),
        new BoostService("Scanner button events", "WiaRpc", true, false),
        new BoostService("Mobile network time", "autotimesvc", true, false),
        new BoostService("Compatibility inventory", "InventorySvc", true, false),
        new BoostService("Device usage messages", "dmwappushservice", true, false),
        new BoostService("Diagnostics collector", "diagnosticshub.standardcollector.service", true, false),
        new BoostService("Data sharing between apps", "DsSvc", true, false),
        new BoostService("Problem reports panel", "wercplsupport", true, false),
    };
}
