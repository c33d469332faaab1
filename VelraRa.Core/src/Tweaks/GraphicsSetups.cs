using VelraRa.Core.Platform;

namespace VelraRa.Core.Tweaks;

/// <summary>
/// Which GPU setups fit which goal, per vendor. Only Nvidia setups are offered;
/// every other vendor/goal combination gets none.
/// </summary>
public static class GraphicsSetups
{
    /// <summary>
    /// Lookup only, no hardware check. An unlisted pair returns an empty list, never null, so
    /// callers can iterate without checking.
    /// </summary>
    public static IReadOnlyList<string> For(GpuVendor vendor, Goal goal) => (vendor, goal) switch
    {
        (GpuVendor.Nvidia, Goal.Fps)      => ["nv-power", "nv-texture", "nv-threaded"],
        (GpuVendor.Nvidia, Goal.Input)    => ["nv-power", "nv-latency"],
        (GpuVendor.Nvidia, Goal.Balanced) => ["nv-latency", "nv-threaded"],
        _ => [],
    };
}
