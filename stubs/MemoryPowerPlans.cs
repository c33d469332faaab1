// Stand-in for Windows power plans (WinPowerPlans), for the tests: plans and settings in memory.
using VelraRa.Core.Platform;

namespace VelraRa.Stubs;

public class MemoryPowerPlans(Guid active) : IPowerPlans
{
    private readonly Dictionary<(Guid, Guid, Guid), (uint, uint)> _settings = new();

    public Guid Active { get; private set; } = active;

    public Guid GetActive() => Active;

    public void SetActive(Guid plan) => Active = plan;

    public (uint Ac, uint Dc) GetSetting(Guid plan, Guid subgroup, Guid setting) =>
        _settings.TryGetValue((plan, subgroup, setting), out var v)
            ? v
            : throw new InvalidOperationException("Windows couldn't read a power setting (code 2).");

    public void SetSetting(Guid plan, Guid subgroup, Guid setting, uint ac, uint dc) =>
        _settings[(plan, subgroup, setting)] = (ac, dc);
}
