using System.Runtime.InteropServices;

namespace VelraRa.Core.Safety;

/// <summary>
/// Catches VelraRa running as a different user than the one you're signed in
/// as. Most tweaks land in HKCU and the user's own files, so an admin account
/// that isn't the logged-in user applies everything to the admin profile
/// instead, and nothing looks changed when you come back to your own account.
/// </summary>
public static class AccountCheck
{
    [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool WTSQuerySessionInformation(
        nint server, int sessionId, int infoClass, out nint buffer, out int bytes);

    [DllImport("wtsapi32.dll")]
    private static extern void WTSFreeMemory(nint memory);

    /// <summary>True when the signed-in account is the one that owns this process.</summary>
    public static bool SameAccount(string elevatedUser, string signedInUser)
    {
        // Couldn't ask Windows: stay quiet rather than block someone on a hunch.
        if (string.IsNullOrEmpty(signedInUser)) return true;
        // Domain prefixes are stripped from both sides and the comparison ignores case, so
        // "PC\\Alice" matches "alice".
        return string.Equals(Bare(elevatedUser), Bare(signedInUser), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Who is signed in on this machine, or null if Windows won't say. A UAC
    /// prompt can land on a different account than the one you're actually on,
    /// so the Environment.UserName this process started with can be wrong.
    /// WTSUserName is the answer for this process's session.
    /// </summary>
    public static string? SignedInUser()
    {
        try
        {
            var session = System.Diagnostics.Process.GetCurrentProcess().SessionId;
            // Info class 5 is WTSUserName, queried for this process's own session on the local
            // server.
            if (!WTSQuerySessionInformation(nint.Zero, session, 5, out var buf, out _))
                return null;
            // The buffer is owned by WTS and must be released with WTSFreeMemory even if
            // marshalling throws.
            try { return Marshal.PtrToStringUni(buf); }
            finally { WTSFreeMemory(buf); }
        }
        catch
        {
            // Any failure, including a missing DLL, reports "unknown" rather than crashing;
            // SameAccount then treats that as a match.
            return null;
        }
    }

    /// <summary>
    /// Assumes a non-null input; a trailing backslash yields an empty name.
    /// </summary>
    internal static string Bare(string u)
    {
        // "DOMAIN\\name" → "name". Case handled by the caller.
        return u.Contains('\\') ? u[(u.LastIndexOf('\\') + 1)..] : u;
    }
}
