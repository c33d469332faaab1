namespace VelraRa.Core.Safety;

public interface IRestorePoints
{
    IReadOnlyList<RestorePointInfo> List();
    void Create(string description);

    // Off by default on Windows, which makes restore-point-first a lie on most machines.
    void TurnOnProtection();
}
