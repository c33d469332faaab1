namespace VelraRa.Core.Platform;

public interface IPowerPlans
{
    Guid GetActive();
    void SetActive(Guid plan);

    /// <summary>AC then DC value of the setting in the given plan.</summary>
    (uint Ac, uint Dc) GetSetting(Guid plan, Guid subgroup, Guid setting);
    /// <summary>
    /// The AC and DC values are set together, in the same order GetSetting returns them.
    /// </summary>
    void SetSetting(Guid plan, Guid subgroup, Guid setting, uint ac, uint dc);
}
