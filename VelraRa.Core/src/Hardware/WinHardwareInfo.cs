/*
 * Builds a PcSpecs snapshot on Windows from several sources: WMI queries for CPU, memory modules,
 * video controllers and batteries, the display driver registry keys for adapter memory, and free
 * space on the system drive. Read calls the private Query helper once for each WMI class. Query
 * copies the results into a list, so the searcher can be disposed before Read uses the values.
 */
using Microsoft.Win32;
using System.Management;

namespace VelraRa.Core.Hardware;

public class WinHardwareInfo : IHardwareInfo
{
    // Display adapter class key; display drivers write the adapter's memory
    // size under its 4-digit subkeys.
    private const string DisplayClass =
        @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";

    public PcSpecs Read()
    {
        var cpu  = Query("SELECT Name, NumberOfCores FROM Win32_Processor").FirstOrDefault();
        string cpuName = (cpu?["Name"] as string)?.Trim() ?? "Unknown CPU";
        // With no CPU result, cores is 0, which TierRater scores as 0.
        int cores      = Convert.ToInt32(cpu?["NumberOfCores"] ?? 0);

        ulong memBytes = 0;
        foreach (var m in Query("SELECT Capacity FROM Win32_PhysicalMemory"))
            memBytes += Convert.ToUInt64(m["Capacity"] ?? 0UL);
        // Sums every module's capacity, then rounds to whole GiB, e.g. two 8589934592-byte modules
        // give 16.
        int ramGB = (int)Math.Round(memBytes / 1024.0 / 1024 / 1024);

        var gpus      = Query("SELECT Name, AdapterRAM, CurrentRefreshRate FROM Win32_VideoController");
        var names     = gpus.Select(g => g["Name"] as string).Where(n => !string.IsNullOrEmpty(n));
        string gpuNames  = string.Join(", ", names);
        var rates        = gpus.Select(g => g["CurrentRefreshRate"])
                               .Where(r => r is not null && Convert.ToInt64(r) > 0)
                               .Select(r => $"{r} Hz");
        string refreshRates = string.Join(", ", rates);

        long vram = 0;
        using (var display = Registry.LocalMachine.OpenSubKey(DisplayClass))
        {
            foreach (var sub in display?.GetSubKeyNames() ?? Array.Empty<string>())
            {
                // Only four-digit numeric subkeys are read, subkeys that deny access are skipped,
                // and the largest size across all adapters is kept.
                if (sub.Length != 4 || !sub.All(char.IsDigit)) continue;
                try
                {
                    using var key = display!.OpenSubKey(sub);
                    if (key?.GetValue("HardwareInformation.qwMemorySize") is long b && b > vram) vram = b;
                }
                catch (System.Security.SecurityException) { }
            }
        }

        if (vram == 0) // no driver key — fall back to WMI's 32-bit guess
            foreach (var g in gpus)
                vram = Math.Max(vram, Convert.ToInt64(g["AdapterRAM"] ?? 0L));

        // Any battery instance marks the machine as a laptop.
        bool isLaptop = Query("SELECT Name FROM Win32_Battery").Count > 0;
        string drive  = Environment.GetEnvironmentVariable("SystemDrive") ?? "C:";
        int freeGB    = (int)(new DriveInfo(drive).AvailableFreeSpace / 1024 / 1024 / 1024);

        // VRAM is converted to GiB with one decimal, e.g. 8589934592 bytes gives 8.0.
        return new PcSpecs(cpuName, cores, ramGB,
                           gpuNames, Math.Round(vram / 1024.0 / 1024 / 1024, 1),
                           isLaptop, freeGB, refreshRates);
    }

    private static List<ManagementBaseObject> Query(string wql)
    {
        using var q = new ManagementObjectSearcher(wql);
        return q.Get().Cast<ManagementBaseObject>().ToList();
    }
}
