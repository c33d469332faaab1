using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using VelraRa.Core.Licensing;

namespace VelraRa.Tests;

public class LicenseTests
{
    private static readonly DateTimeOffset Now = new(2026, 12, 1, 12, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// A new P-256 key per test; the verifier gets its public key as base64 SubjectPublicKeyInfo.
    /// </summary>
    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private TokenVerifier Verifier => new(Convert.ToBase64String(_key.ExportSubjectPublicKeyInfo()));

    /// <summary>
    /// Token: base64url JSON payload, ".", base64url ECDSA SHA-256 signature. exp is in Unix
    /// milliseconds.
    /// </summary>
    private static string Sign(ECDsa key, string pc, DateTimeOffset exp, string kind, string? plan)
    {
        var payload = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(
            new { pc, exp = exp.ToUnixTimeMilliseconds(), kind, plan }));
        // The signature covers the ASCII of the encoded payload text, not the decoded JSON.
        var signature = key.SignData(Encoding.ASCII.GetBytes(payload), HashAlgorithmName.SHA256);
        return payload + "." + Base64Url.EncodeToString(signature);
    }

    private LicenseState Evaluate(string token) => LicenseEvaluator.Evaluate(token, Verifier, "pc1", Now);

    [Fact]
    public void PaidTokenGivesProWithPlanAndExpiry()
    {
        var exp = Now.AddDays(30);
        var state = Evaluate(Sign(_key, "pc1", exp, "paid", "yearly"));
        Assert.Equal(new LicenseState(Access.Pro, exp, "yearly", EndReason.None), state);
    }

    [Fact]
    public void ExpiredPaidTokenAsksToReconnect()
    {
        // One minute past expiry still keeps the plan, but gives Free and asks to reconnect.
        var state = Evaluate(Sign(_key, "pc1", Now.AddMinutes(-1), "paid", "yearly"));
        Assert.Equal((Access.Free, "yearly", EndReason.NeedsReconnect), (state.Access, state.Plan, state.Reason));
    }

    [Fact]
    public void TrialIsTrialUntilItEnds()
    {
        Assert.Equal(Access.Trial, Evaluate(Sign(_key, "pc1", Now.AddDays(7), "trial", null)).Access);
        var ended = Evaluate(Sign(_key, "pc1", Now.AddDays(-1), "trial", null));
        Assert.Equal((Access.Free, EndReason.TrialEnded), (ended.Access, ended.Reason));
    }

    [Fact]
    public void ForeignTamperedOrBadTokensGiveFree()
    {
        var good = Sign(_key, "pc1", Now.AddDays(30), "paid", "yearly");
        var parts = good.Split('.');
        // The payload is re-encoded with another plan but keeps the old signature, which must then
        // fail.
        var tampered = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(
            Encoding.UTF8.GetString(Base64Url.DecodeFromChars(parts[0])).Replace("yearly", "lifetime"))) + "." + parts[1];
        using var other = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var free = new LicenseState(Access.Free, null, null, EndReason.None);

        // A token for another PC, one altered, or one signed by another key gives plain Free with
        // no reason.
        Assert.Equal(free, Evaluate(Sign(_key, "pc2", Now.AddDays(30), "paid", "yearly")));
        Assert.Equal(free, Evaluate(tampered));
        Assert.Equal(free, Evaluate(Sign(other, "pc1", Now.AddDays(30), "paid", "yearly")));
        // Empty, missing or extra dots, invalid base64url and an empty signature must all give
        // Free without throwing.
        foreach (var bad in new[] { "", "no-dot", "a.b.c", "!!.??", parts[0] + "." })
            Assert.Equal(free, Evaluate(bad));
    }

    [Fact]
    public void OtherKindsGiveFree()
    {
        Assert.Equal(Access.Free, Evaluate(Sign(_key, "pc1", Now.AddDays(30), "gift", "yearly")).Access);
    }
}

public class LicenseClientTests
{
    [Fact]
    public async Task RefusalsComeBackWithoutATokenWithTheServersMessage()
    {
        // The key is passed with spaces around it. Both activation and trial come back with the
        // server's refusal text and KeyRejected set.
        using var server = new VelraRa.Stubs.LicenseServer();
        var client = new LicenseClient(new HttpClient(), server.Url);
        foreach (var result in new[] { await client.ActivateAsync(" KEY-1 ", "pc1"), await client.StartTrialAsync("pc1") })
            Assert.Equal(new ServerResult(null, VelraRa.Stubs.LicenseServer.Refusal, KeyRejected: true), result);
    }

    [Fact]
    public async Task NothingListeningGivesTheOfflineMessage()
    {
        // A port nothing listens on gives the offline message and KeyRejected false, unlike a
        // refusal.
        var client = new LicenseClient(new HttpClient(), $"http://127.0.0.1:{VelraRa.Stubs.LicenseServer.FreePort()}/");
        var result = await client.ActivateAsync("KEY-1", "pc1");
        Assert.Null(result.Token);
        Assert.False(result.KeyRejected);
        Assert.StartsWith("Couldn't reach the VelraRa license server.", result.Error);
    }

    [Fact]
    public void StoreRoundTripsAndABrokenFileIsEmpty()
    {
        // The "sub" folder does not exist yet, so Save must create it, and a missing file loads as
        // Empty.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "sub", "license.json");
        var store = new LicenseStore(path);
        Assert.Equal(LicenseFile.Empty, store.Load());
        store.Save(new LicenseFile("token", "KEY-1"));
        Assert.Equal(new LicenseFile("token", "KEY-1"), new LicenseStore(path).Load());
        File.WriteAllText(path, "{ broken");
        // Broken JSON loads as Empty rather than throwing.
        Assert.Equal(LicenseFile.Empty, store.Load());
    }

    [Fact]
    public void PcIdIgnoresCaseAndSpaces() =>
        Assert.Equal(PcId.FromMachineGuid("abc-DEF"), PcId.FromMachineGuid("  ABC-def \n"));
}
