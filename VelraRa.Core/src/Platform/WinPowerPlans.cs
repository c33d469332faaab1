/*
 * Wraps the power-plan calls of powrprof.dll, where each public method makes one or two native
 * calls and passes every return code to Check. GetActive must free the buffer Windows hands back,
 * and SetSetting re-applies the plan when it is the active one, so a setting write can involve two
 * more calls.
 */
using System.Runtime.InteropServices;

namespace VelraRa.Core.Platform;

/// <summary>IPowerPlans over powrprof.dll. A non-zero result throws with its code.</summary>
public class WinPowerPlans : IPowerPlans
{
    public Guid GetActive()
    {
        Check(PowerGetActiveScheme(0, out var p), "read the active power plan");
        // The GUID is allocated by Windows and must be freed with LocalFree.
        try { return Marshal.PtrToStructure<Guid>(p); }
        finally { LocalFree(p); }
    }

    public void SetActive(Guid plan) => Check(PowerSetActiveScheme(0, plan), "switch the power plan");

    /// <summary>
    /// AC is read before DC. If the DC read fails, Check throws and the AC value is discarded.
    /// </summary>
    public (uint Ac, uint Dc) GetSetting(Guid plan, Guid subgroup, Guid setting)
    {
        Check(PowerReadACValueIndex(0, plan, subgroup, setting, out var ac), "read a power setting");
        Check(PowerReadDCValueIndex(0, plan, subgroup, setting, out var dc), "read a power setting");
        return (ac, dc);
    }

    /// <summary>
    /// AC is written first, so if the DC write throws, the AC change stays in place.
    /// </summary>
    public void SetSetting(Guid plan, Guid subgroup, Guid setting, uint ac, uint dc)
    {
        Check(PowerWriteACValueIndex(0, plan, subgroup, setting, ac), "change a power setting");
        Check(PowerWriteDCValueIndex(0, plan, subgroup, setting, dc), "change a power setting");
        // A write to the active plan takes effect only once the plan is set active again.
        if (plan == GetActive()) SetActive(plan);
    }

    /// <summary>
    /// For example, code 5 while switching gives "Windows couldn't switch the power plan (code 5)."
    /// </summary>
    private static void Check(uint result, string what)
    {
        if (result != 0) throw new InvalidOperationException($"Windows couldn't {what} (code {result}).");
    }

    [DllImport("powrprof.dll")]
    private static extern uint PowerGetActiveScheme(nint root, out nint scheme);

    /// <summary>
    /// `in Guid` passes the GUID by reference, which matches the native GUID pointer parameters.
    /// </summary>
    [DllImport("powrprof.dll")]
    private static extern uint PowerSetActiveScheme(nint root, in Guid scheme);

    [DllImport("powrprof.dll")]
    private static extern uint PowerReadACValueIndex(nint root, in Guid scheme, in Guid subgroup, in Guid setting, out uint value);

    [DllImport("powrprof.dll")]
    private static extern uint PowerReadDCValueIndex(nint root, in Guid scheme, in Guid subgroup, in Guid setting, out uint value);

    [DllImport("powrprof.dll")]
    private static extern uint PowerWriteACValueIndex(nint root, in Guid scheme, in Guid subgroup, in Guid setting, uint value);

    [DllImport("powrprof.dll")]
    private static extern uint PowerWriteDCValueIndex(nint root, in Guid scheme, in Guid subgroup, in Guid setting, uint value);

    /// <summary>
    /// Frees the buffer that PowerGetActiveScheme allocated.
    /// </summary>
    [DllImport("kernel32.dll")]
    private static extern nint LocalFree(nint memory);
}
