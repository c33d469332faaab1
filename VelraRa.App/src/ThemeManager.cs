/*
 * Turns a theme's two accent color strings into brushes and stores them in application-wide
 * resources under fixed keys, so anything bound to those keys picks up the new colors. Gradient
 * builds the same diagonal gradient without storing it. DarkTitleBar asks DWM to draw a window's
 * native caption dark. LicenseConfig holds the license, store and update endpoints and a key
 * string.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using VelraRa.Core.Settings;

namespace VelraRa.App;

public static class ThemeManager
{
    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

    public static void Apply(Theme theme)
    {
        // Both strings are parsed before any resource is replaced, so an unparseable value throws
        // and leaves the current theme untouched.
        var accent = (Color)ColorConverter.ConvertFromString(theme.Accent);
        var accent2 = (Color)ColorConverter.ConvertFromString(theme.Accent2);
        var r = Application.Current.Resources;
        r["Accent"] = new SolidColorBrush(accent);
        r["Accent2"] = new SolidColorBrush(accent2);
        // Alpha 0x33 is 51 of 255, about 20% opacity; an accent of #0078D4 becomes #330078D4.
        r["AccentSoft"] = new SolidColorBrush(Color.FromArgb(0x33, accent.R, accent.G, accent.B));
        r["AccentGrad"] = new LinearGradientBrush(accent, accent2, new Point(0, 0), new Point(1, 1));
        // Stored as a Color rather than a brush, for consumers that need a raw color value.
        r["AccentGlow"] = accent;
    }

    public static Brush Gradient(Theme theme) => new LinearGradientBrush(
        (Color)ColorConverter.ConvertFromString(theme.Accent),
        (Color)ColorConverter.ConvertFromString(theme.Accent2),
        new Point(0, 0), new Point(1, 1));

    /// <summary>Makes the native title bar dark to match the app.</summary>
    public static void DarkTitleBar(Window w)
    {
        // EnsureHandle creates the HWND if the window has not been shown yet, so this can run
        // before Show.
        var hwnd = new WindowInteropHelper(w).EnsureHandle();
        int on = 1;
        DwmSetWindowAttribute(hwnd, 20, ref on, 4);   // DWMWA_USE_IMMERSIVE_DARK_MODE
        int color = 0x140B0B;                         // COLORREF bgr (#0B0B14)
        DwmSetWindowAttribute(hwnd, 35, ref color, 4); // caption, Windows 11 22000+
    }
}

/// <summary>
/// Values are const, so any assembly that uses them compiles them in and must be rebuilt when they
/// change.
/// </summary>
public static class LicenseConfig
{
    public const string ServerUrl = "https://license.example";
    public const string PublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEriVRtHCTCEWWoaovmTA3veVDpmtr5JUU1dZ1au2swH26lLwikl2LdCE630T07fXVkwhCsvYdpgEh/KPRRRHAzA==";
    public const string BuyUrl = "https://store.example/pro/";
    public const string UpdateUrl = "https://updates.example";
}
