using System.Runtime.InteropServices;

namespace VelraRa.Core.Platform;

/// <summary>Which GPU vendor, if any, owns the adapters we found.</summary>
public static class GpuVendors
{
    /// <summary>
    /// NVIDIA names are checked first, so a string listing both vendors resolves to Nvidia. Null is
    /// treated as empty and gives None.
    /// </summary>
    public static GpuVendor From(string? gpuNames) => (gpuNames ?? "") switch
    {
        var s when s.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase)
                || s.Contains("GeForce", StringComparison.OrdinalIgnoreCase) => GpuVendor.Nvidia,
        var s when s.Contains("Radeon", StringComparison.OrdinalIgnoreCase)
                || s.Contains("AMD", StringComparison.OrdinalIgnoreCase) => GpuVendor.Amd,
        _ => GpuVendor.None,
    };
}

/// <summary>
/// Reads and sets values in the NVIDIA driver's own settings store (the one
/// the NVIDIA Control Panel writes to), through nvapi64.dll's profile API.
///
/// Undo is not "write the old number back": Reset deletes the setting from
/// the global profile, which hands the decision back to the driver.
/// </summary>
public sealed class WinGpuSettings : IGpuSettings
{
    public string? Unavailable(GpuVendor vendor)
    {
        if (vendor != GpuVendor.Nvidia) return "VelraRa can only change NVIDIA graphics settings for now.";
        // A successful driver start means usable; the exception text is appended for the user.
        try { Nv.Init(); return null; }
        catch (Exception e) { return "No working NVIDIA driver was found on this PC. " + e.Message; }
    }

    public uint? Get(GpuVendor vendor, string setting)
    {
        return Nv.Session(false, (h, p) =>
        {
            var buf = Nv.NewSetting();
            try
            {
                var st = Nv.GetSetting(h, p, Id(setting), buf);
                // Checked before Check so an unset setting reads as null instead of throwing.
                if (st == Nv.SettingNotFound) return null;   // not set on this profile
                Nv.Check(st, "read");
                // Only a value stored on this profile itself counts; one
                // inherited from elsewhere doesn't.
                if (Marshal.ReadInt32(buf, Nv.LocationOffset) != 0) return null;
                // The raw 32-bit value is reinterpreted as unsigned, so stored negatives come back
                // as large uints.
                return (uint?)Marshal.ReadInt32(buf, Nv.CurrentOffset);
            }
            finally { Marshal.FreeHGlobal(buf); }
        });
    }

    public void Set(GpuVendor vendor, string setting, uint value)
    {
        Nv.Session(true, (h, p) =>
        {
            var buf = Nv.NewSetting();
            try
            {
                // Only the id and current value are filled; the rest stays zeroed from NewSetting,
                // including the version tag.
                Marshal.WriteInt32(buf, Nv.IdOffset, (int)Id(setting));
                Marshal.WriteInt32(buf, Nv.CurrentOffset, (int)value);
                Nv.Check(Nv.SetSetting(h, p, buf), "change");
            }
            finally { Marshal.FreeHGlobal(buf); }
            // Return value is unused; Session needs a type argument.
            return 0;
        });
    }

    public void Reset(GpuVendor vendor, string setting)
    {
        Nv.Session(true, (h, p) =>
        {
            var st = Nv.DeleteSetting(h, p, Id(setting));
            // Already not set is exactly what we want, so treat it as done.
            if (st != Nv.SettingNotFound) Nv.Check(st, "reset");
            return 0;
        });
    }

    /// <summary>
    /// Setting ids are hex strings, with or without a 0x prefix. Example: "10F9DC81" gives
    /// 0x10F9DC81. Non-hex text throws FormatException.
    /// </summary>
    private static uint Id(string setting) => Convert.ToUInt32(setting, 16);

    /// <summary>
    /// The native half: NVAPI is a C API, so reaching it from C# means
    /// calling nvapi64.dll's exported entry point, asking it for each
    /// function by magic number, and filling NVDRS_SETTING by hand.
    /// </summary>
    private static class Nv
    {
        // ---------- NVDRS_SETTING_V1, byte offsets ----------
        public const int SettingNotFound = unchecked((int)0xFFFFFF60);   // -160
        /// <summary>
        /// The struct size in bytes (0x3020); NewSetting builds the version tag from it.
        /// </summary>
        private const int Size = 12_320;
        public const int IdOffset = 4_100;
        public const int LocationOffset = 4_108;
        public const int CurrentOffset = 8_220;

        /// <summary>
        /// Not synchronised; concurrent first calls may both run initialisation.
        /// </summary>
        private static bool _ready;

        [DllImport("nvapi64.dll", CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "nvapi_QueryInterface")]
        private static extern nint QueryInterface(uint id);

        private static T Fn<T>(uint id) where T : Delegate
        {
            // A zero pointer means this driver does not export the requested function.
            var p = QueryInterface(id);
            if (p == nint.Zero) throw new InvalidOperationException(
                "This NVIDIA driver is too old. Update it and try again.");
            return Marshal.GetDelegateForFunctionPointer<T>(p);
        }

        public static void Init()
        {
            if (_ready) return;
            // The flag is set only after a successful start, so a failed start is retried on the
            // next call.
            Check(Fn<NoArg>(0x0150E828)(), "start");
            _ready = true;
        }

        // The setting is passed as a plain pointer, as the C API itself does.
        public static int GetSetting(nint h, nint p, uint id, nint s) =>
            Fn<GetFn>(0x73BF7F38)(h, p, id, s);

        public static int SetSetting(nint h, nint p, nint s) =>
            Fn<SetFn>(0x577DD202)(h, p, s);

        public static int DeleteSetting(nint h, nint p, uint id) =>
            Fn<DelFn>(0xE4A26362)(h, p, id);

        /// <summary>
        /// Open a session, load the settings, find the global driver profile,
        /// hand both to `work`, then free the session. Writes need saving back;
        /// reads don't.
        /// </summary>
        public static T Session<T>(bool save, Func<nint, nint, T> work)
        {
            Init();
            // The handle comes from this call, so the finally block below only runs once it
            // exists.
            Check(Fn<OutHandle>(0x0694D52E)(out var h), "open");
            try
            {
                Check(Fn<Handle>(0x375DBD6B)(h), "load");
                Check(Fn<ProfileOut>(0x617BFF9F)(h, out var p), "find the global profile of");
                var result = work(h, p);
                // Save runs only after work returns; if work throws, changes are discarded with
                // the session.
                if (save) Check(Fn<Handle>(0xFCBC7E14)(h), "save");
                return result;
            }
            finally { Fn<Handle>(0xDAD9CFF8)(h); }
        }

        /// <summary>A zeroed NVDRS_SETTING with the version tag filled in.</summary>
        public static nint NewSetting()
        {
            var p = Marshal.AllocHGlobal(Size);
            // Zeroes the whole block because AllocHGlobal memory is not cleared.
            for (var i = 0; i < Size; i += 4)
                Marshal.WriteInt32(p, i, 0);
            // Struct version = sizeof | (1 << 16).
            Marshal.WriteInt32(p, 0, Size | (1 << 16));
            return p;
        }

        public static void Check(int status, string what)
        {
            // Any nonzero status throws; callers that accept SettingNotFound must test for it
            // first.
            if (status != 0) throw new InvalidOperationException(
                $"The NVIDIA driver couldn't {what} its settings (code {status}).");
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int NoArg();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int OutHandle(out nint h);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int Handle(nint h);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ProfileOut(nint h, out nint p);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int GetFn(nint h, nint p, uint id, nint s);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int SetFn(nint h, nint p, nint s);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int DelFn(nint h, nint p, uint id);
    }
}
