/*
 * Holds one machine's hardware snapshot and scores its cores, RAM and VRAM into a tier.
 */
namespace VelraRa.Core.Hardware;

public record PcSpecs(string CpuName, int Cores, int RamGB,
                      string GpuNames, double VramGB, bool IsLaptop,
                      int FreeDiskGB, string RefreshRates);

public static class TierRater
{
    public static Tier Rate(PcSpecs s)
    {
        int c = s.Cores >= 8 ? 2 : s.Cores >= 6 ? 1 : 0;
        int r = s.RamGB >= 31 ? 2 : s.RamGB >= 15 ? 1 : 0;
        int g = s.VramGB >= 11 ? 2 : s.VramGB >= 5.5 ? 1 : 0;
        int total = c + r + g;

        // Each part scores 0 to 2, and a zero VRAM score always means Low, e.g. 8 cores, 32 GB and
        // 4 GB VRAM total 4 but still rate Low.
        if (total <= 2 || g == 0) return Tier.Low;
        if (total >= 5 && g == 2) return Tier.High;
        return Tier.Mid;
    }
}
