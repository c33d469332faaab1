// Stand-in for System Restore (WinRestorePoints), for the tests: points kept with the time given.
using Microsoft.Win32;
using VelraRa.Core.Platform;
using VelraRa.Core.Safety;

namespace VelraRa.Stubs;

public class MemoryRestorePoints(Func<DateTime> now, IRegistry registry) : IRestorePoints
{
    public List<RestorePointInfo> Points { get; } = [];
    public bool ProtectionOn { get; set; }

    public IReadOnlyList<RestorePointInfo> List() => Points;

    public void Create(string description)
    {
        if (!ProtectionOn) throw new InvalidOperationException("System Protection is turned off for this drive.");
        // As Windows does, a point within the creation frequency (24 hours unless the registry
        // says otherwise) is quietly not made.
        var frequency = registry.Read(RestoreGate.FrequencyPath, RestoreGate.FrequencyName) is
            { Existed: true, Kind: RegistryValueKind.DWord } f ? int.Parse(f.Text) : 1440;
        if (Points.Any(p => now() - p.Created < TimeSpan.FromMinutes(frequency))) return;
        Points.Add(new RestorePointInfo(description, now()));
    }

    public void TurnOnProtection() => ProtectionOn = true;
}
