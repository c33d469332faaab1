namespace VelraRa.Core.Boost;

/// <summary>One app that can give back memory. Data only.</summary>
/// <param name="Name">Plain English name (browser, design tool, etc).</param>
/// <param name="Processes">Every process the app actually runs as, lower case, without ".exe".</param>
/// <param name="Relaunch">True if it should be opened again afterwards.</param>
/// <param name="Deep">True if it needs administrator rights.</param>
public record BoostApp(string Name, IReadOnlyList<string> Processes, bool Relaunch = false, bool Deep = false, bool Optional = false);

/// <summary>A Windows background service that is safe to stop for a while, and start again.</summary>
/// <param name="Name">Plain English name.</param>
/// <param name="ServiceName">The service's real name, as Windows knows it (e.g. "WSearch").</param>
/// <param name="Deep">True if it needs administrator rights.</param>
/// <param name="PerUser">True if it is a per-user service.</param>
public record BoostService(string Name, string ServiceName, bool Deep = false, bool PerUser = false, bool DisableAfter = true);
