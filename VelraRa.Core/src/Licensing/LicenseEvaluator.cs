namespace VelraRa.Core.Licensing;

public static class LicenseEvaluator
{
    /// <summary>
    /// Decides what the app is allowed to be right now. A token that fails
    /// verification or belongs to another machine means free access.
    /// </summary>
    public static LicenseState Evaluate(string? token, TokenVerifier verifier, string pc, DateTimeOffset now)
    {
        var t = verifier.Verify(token);
        if (t is null || t.Pc != pc) return new(Access.Free, null, null, EndReason.None);

        // Exp is Unix milliseconds, so 1700000000000 is 14 November 2023 UTC.
        var exp = DateTimeOffset.FromUnixTimeMilliseconds(t.Exp);

        // Only an unexpired "paid" or "trial" token grants more than Free; an expired paid token
        // keeps its plan so the app can ask for a reconnect, and any other kind falls to Free with
        // no expiry.
        return (t.Kind, exp > now) switch
        {
            ("paid",  true)  => new(Access.Pro,  exp, t.Plan, EndReason.None),
            ("paid",  false) => new(Access.Free, exp, t.Plan, EndReason.NeedsReconnect),
            ("trial", true)  => new(Access.Trial, exp, null, EndReason.None),
            ("trial", false) => new(Access.Free,  exp, null, EndReason.TrialEnded),
            _                => new(Access.Free,  null, null, EndReason.None),
        };
    }
}
