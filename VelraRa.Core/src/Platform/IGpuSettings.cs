namespace VelraRa.Core.Platform;

public enum GpuVendor { None, Nvidia, Amd }

// Driver settings of the kind the vendor control panels expose.
public interface IGpuSettings
{
    /// <summary>Null if it can be read and written; otherwise why not.</summary>
    string? Unavailable(GpuVendor vendor);

    /// <summary>The live value, or null if the setting doesn't exist on this driver.</summary>
    uint? Get(GpuVendor vendor, string setting);

    /// <summary>
    /// Writes the value; Get reports null for a setting this driver lacks.
    /// </summary>
    void Set(GpuVendor vendor, string setting, uint value);

    /// <summary>Back to the driver's own default.</summary>
    void Reset(GpuVendor vendor, string setting);
}
