// Stand-in for the NVIDIA driver's settings (WinGpuSettings), for the tests: settings in memory.
using VelraRa.Core.Platform;

namespace VelraRa.Stubs;

public class MemoryGpuSettings : IGpuSettings
{
    public Dictionary<string, uint> Settings { get; } = new(StringComparer.OrdinalIgnoreCase);

    // Another vendor gets WinGpuSettings' own answer, which it gives without asking a driver.
    public string? Unavailable(GpuVendor vendor) =>
        vendor == GpuVendor.Nvidia ? null : new WinGpuSettings().Unavailable(vendor);

    public uint? Get(GpuVendor vendor, string setting) =>
        Settings.TryGetValue(setting, out var v) ? v : null;

    public void Set(GpuVendor vendor, string setting, uint value) => Settings[setting] = value;

    public void Reset(GpuVendor vendor, string setting) => Settings.Remove(setting);
}
