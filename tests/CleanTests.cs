using VelraRa.Core.Cleaning;

namespace VelraRa.Tests;

public sealed class CleanTests : IDisposable
{
    /// <summary>
    /// Test files marked old are two days back, before this 24-hour cutoff, and the others are
    /// newer.
    /// </summary>
    private static readonly DateTime Cutoff = DateTime.Now.AddHours(-24);
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string File(string relative, int bytes, bool old = true)
    {
        var path = Path.Combine(_dir, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllBytes(path, new byte[bytes]);
        if (old) System.IO.File.SetLastWriteTime(path, DateTime.Now.AddDays(-2));
        return path;
    }

    [Fact]
    public void CleanRemovesOldMatchingFilesAndEmptySubfolders()
    {
        // Old *.tmp files: 100 + 50 + 20 = 170 bytes in 3 files. new.tmp is too young, and
        // keep.log does not match.
        File("a.tmp", 100); File(@"sub/b.tmp", 50); File("new.tmp", 10, old: false); File("keep.log", 30);
        File(@"sub/deeper/c.tmp", 20);
        var target = new CleanTarget("t", "Test", "Test files.", [new CleanLocation(_dir, "*.tmp", Recursive: true)]);

        Assert.Equal(new CleanSize(170, 3), Cleaner.Measure(target, Cutoff));
        Assert.Equal(new CleanResult(170, 3, 0), Cleaner.Clean(target, Cutoff));
        // sub and sub/deeper are removed once empty, while the root folder itself stays.
        Assert.False(Directory.Exists(Path.Combine(_dir, "sub")));
        Assert.Equal(["keep.log", "new.tmp"], Directory.GetFiles(_dir).Select(Path.GetFileName).Order());
        Assert.Equal(new CleanSize(0, 0), Cleaner.Measure(target, Cutoff));
    }

    [Fact]
    public void NonRecursiveLocationLeavesSubfolders()
    {
        File("a.dmp", 100); File(@"sub/b.dmp", 50);
        // A location whose folder does not exist is passed over without failing the clean.
        var target = new CleanTarget("t", "Test", "Test files.",
            [new CleanLocation(_dir, "*", Recursive: false), new CleanLocation(Path.Combine(_dir, "missing"), "*", true)]);

        Assert.Equal(new CleanResult(100, 1, 0), Cleaner.Clean(target, Cutoff));
        Assert.True(System.IO.File.Exists(Path.Combine(_dir, "sub", "b.dmp")));
    }

    /// <summary>
    /// Below 1 GiB sizes are MB with one decimal and ".0" dropped, so 1073741823 bytes is "1024
    /// MB". 2791728742 / 1073741824 ≈ 2.6 GB.
    /// </summary>
    [Theory]
    [InlineData(0, "0 MB")]
    [InlineData(1572864, "1.5 MB")]
    [InlineData(1073741823, "1024 MB")]
    [InlineData(1073741824, "1 GB")]
    [InlineData(2791728742, "2.6 GB")]
    public void FormatSizeInMbThenGb(long bytes, string text) => Assert.Equal(text, Cleaner.FormatSize(bytes));
}
