using VelraRa.Core;
using VelraRa.Core.Safety;
using VelraRa.Core.Settings;
using VelraRa.Core.Updates;

namespace VelraRa.Tests;

public sealed class AppTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temporary folder, and
    /// Dispose deletes it with everything in it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string Write(string relative, string text, DateTime? when = null)
    {
        var path = Path.Combine(_dir, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        // The folder's time is set, not the file's, so a test can make one copied folder older
        // than another.
        if (when is { } w) Directory.SetLastWriteTime(Path.GetDirectoryName(path)!, w);
        return path;
    }

    [Fact]
    public void SettingsRoundTripAndFallBackToDefaults()
    {
        var path = Path.Combine(_dir, "data", "settings.json");
        var store = new SettingsStore(path);
        Assert.Equal(AppSettings.Defaults, store.Load());
        store.Save(new AppSettings("ice", BoostDeep: true));
        // A fresh store reads what was saved from disk; the second positional argument is
        // BoostDeep.
        Assert.Equal(new AppSettings("ice", true), new SettingsStore(path).Load());
        File.WriteAllText(path, "not json");
        // A file that is not JSON gives settings with the "neon" theme instead of an exception.
        Assert.Equal(new AppSettings("neon"), store.Load());
        // An unknown theme name falls back to the Neon theme.
        Assert.Equal("Neon", ThemeCatalog.Find("gone").Name);
    }

    [Fact]
    public void SupportReportHidesSecretsAndShowsTheLogTail()
    {
        // Thirty lines, each holding the secret in upper case while the secret is given in lower
        // case, so hiding must ignore case.
        var log = Write("velrara.log", string.Join("\n", Enumerable.Range(1, 30).Select(i => $"line {i} KEY-SECRET-1")));
        var report = SupportReport.Build("1.2.3", "Windows 11", [], "Free", 2,
            [("Restore point", true, "found"), ("Same account", false, "bob")], log, ["key-secret-1", "Free", ""]);

        // An empty list of saved files is written as "none".
        Assert.Contains("Saved files: none", report);
        Assert.Contains("✓ Restore point: found", report);
        Assert.Contains("✗ Same account: bob", report);
        Assert.DoesNotContain("line 5 ", report);
        Assert.Contains("line 6 [hidden]", report);
        Assert.Contains("line 30 [hidden]", report);
        Assert.DoesNotContain("SECRET", report);
        Assert.Contains("License: Free", report);   // a short secret is kept as it is

        // A log path that does not exist gives "(no log yet)" rather than an error.
        Assert.Contains("(no log yet)", SupportReport.Build("1", "W", ["a.json"], "Free", 0, [], Path.Combine(_dir, "none.log"), []));
    }

    [Fact]
    public void ReleaseNotesBecomePlainText()
    {
        // Heading marks and bold, code and underscore marks are dropped, even inside "a__b", and
        // "- " and "* " become bullets. CRLF becomes LF and trailing spaces go, while "#1" stays
        // because it opens no line.
        Assert.Equal("Fixes\n• Faster boost\n• code ab kept #1",
            ReleaseNotes.ToPlainText("## Fixes\r\n- **Faster** boost\n* `code` a__b kept #1  "));
        // Notes that are only whitespace give the fixed text.
        Assert.Equal("Improvements and fixes.", ReleaseNotes.ToPlainText("  \n "));
    }

    [Fact]
    public void MigrationMovesOnlyMissingFilesAndRollbackRecoveryTakesTheNewest()
    {
        var data = Path.Combine(_dir, "VelraRa Data");
        Write(@"VelraRa/license.json", "old licence");
        Write(@"VelraRa/settings.json", "old settings");
        Write(@"VelraRa Data/settings.json", "new settings");
        // license.json is missing from the new folder, so it is moved (the old copy is gone).
        // settings.json is already there, so the new one is kept.
        AppPaths.MigrateFrom(Path.Combine(_dir, "VelraRa"), data);
        Assert.Equal("old licence", File.ReadAllText(Path.Combine(data, "license.json")));
        Assert.Equal("new settings", File.ReadAllText(Path.Combine(data, "settings.json")));
        Assert.False(File.Exists(Path.Combine(_dir, "VelraRa", "license.json")));

        // VelraRa.2 is the newer folder. Its license.json is not taken, because data already holds
        // one, so only backup.json is returned, relative to the root.
        Write(@"VelraRa.1/backup.json", "older", DateTime.Now.AddDays(-2));
        Write(@"VelraRa.2/backup.json", "newer", DateTime.Now.AddDays(-1));
        Write(@"VelraRa.2/license.json", "rolled back licence", DateTime.Now.AddDays(-1));
        Assert.Equal([@"VelraRa.2\backup.json"], AppPaths.RecoverFromRollback(_dir, data));
        Assert.Equal("newer", File.ReadAllText(Path.Combine(data, "backup.json")));
        Assert.Equal("old licence", File.ReadAllText(Path.Combine(data, "license.json")));
        // A root that does not exist gives an empty list, not an exception.
        Assert.Empty(AppPaths.RecoverFromRollback(Path.Combine(_dir, "missing"), data));
    }

    /// <summary>
    /// The domain or PC part before the backslash is ignored, and so is case.
    /// </summary>
    [Theory]
    [InlineData(@"PC\Alice", "alice", true)]
    [InlineData("alice", @"DOMAIN\ALICE", true)]
    [InlineData(@"PC\Admin", @"PC\alice", false)]
    [InlineData("Admin", "", true)]   // Windows wouldn't say: no warning
    public void SameAccountIgnoresDomainsAndCase(string elevated, string signedIn, bool same) =>
        Assert.Equal(same, AccountCheck.SameAccount(elevated, signedIn));
}
