/*
 * Labels a before/after change as a rounded signed percentage; for example, 100 to 110 gives
 * "+10%". Changes under 3%, or a before value of zero or less, read as "about the same".
 */
using System.Globalization;

namespace VelraRa.Core.Benchmarks;

public static class BenchmarkCompare
{
    public static string Describe(double before, double after)
    {
        if (before <= 0) return "about the same";
        var pct = (after - before) / before * 100;
        if (Math.Abs(pct) < 3) return "about the same";            // the noise band
        return (pct > 0 ? "+" : "") + Math.Round(pct).ToString(CultureInfo.InvariantCulture) + "%";
    }
}
