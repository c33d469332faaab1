// Stand-in for the Windows service manager (WinServices), for the tests: services kept in memory.
using VelraRa.Core.Platform;

namespace VelraRa.Stubs;

public class MemoryServices : IServices
{
    public Dictionary<string, ServiceState> Services { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Services that refuse to stop, as some Windows services do.</summary>
    public HashSet<string> Unstoppable { get; } = new(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyList<string> Find(string prefix) =>
        [.. Services.Keys.Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))];

    public ServiceState? Get(string name) => Services.GetValueOrDefault(name);

    public void Stop(string name)
    {
        if (Unstoppable.Contains(name)) throw new InvalidOperationException($"{name} can't be stopped.");
        Services[name] = Existing(name) with { Running = false };
    }

    public void Start(string name)
    {
        var s = Existing(name);
        if (s.Mode == StartMode.Disabled) throw new InvalidOperationException($"{name} is disabled.");
        Services[name] = s with { Running = true };
    }

    public void SetStart(string name, StartMode mode, bool delayed) =>
        Services[name] = Existing(name) with { Mode = mode, Delayed = delayed };

    private ServiceState Existing(string name) =>
        Services.GetValueOrDefault(name) ?? throw new InvalidOperationException($"{name} is not installed.");
}
