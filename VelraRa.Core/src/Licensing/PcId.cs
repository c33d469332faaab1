/*
 * Derives a machine identifier by hashing the Windows MachineGuid, with a fixed prefix, into
 * lowercase hex.
 */
using Microsoft.Win32;

namespace VelraRa.Core.Licensing;

public static class PcId
{
    /// <summary>Hex SHA-256 of "VelraRa:" + MachineGuid, lowercased and trimmed.</summary>
    public static string FromMachineGuid(string guid)
    {
        var bytes = System.Security.Cryptography.SHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes("VelraRa:" + guid.Trim().ToLowerInvariant()));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    public static string ForThisPc()
    {
        // Opens the 64-bit registry view explicitly so a 32-bit process reads the same key. If the
        // value is missing, the machine name is hashed instead.
        using var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                                   .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
        var guid = key?.GetValue("MachineGuid") as string ?? Environment.MachineName;
        return FromMachineGuid(guid);
    }
}
