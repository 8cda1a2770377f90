/*
 * Runs Updater against StandIn servers that serve a temporary folder. GetManifest fetches the file
 * list, UpdateSelf gets that manifest first, and Run compares the list with the game folder and
 * returns how many files it fetched. The tests cover which files are fetched, how KeepLocal
 * matches paths, that unsafe paths are refused before anything is written, and that a stale or
 * cancelled run stops.
 */
using System.Security.Cryptography;

namespace LorneTor.Tests;

public class UpdaterTests
{
    /// <summary>Records every report as it is made (Progress&lt;T&gt; would post them later).</summary>
    sealed class Reports : IProgress<UpdateProgress>
    {
        public readonly List<UpdateProgress> All = [];
        public void Report(UpdateProgress p) { lock (All) All.Add(p); }
    }

    /// <summary>
    /// Each call makes a new empty folder, so served and game folders never overlap.
    /// </summary>
    static string Folder() => Directory.CreateTempSubdirectory("lornetor-").FullName;

    static void Write(string dir, string rel, string text)
    {
        var path = Path.Combine(dir, rel);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    [Fact]
    public async Task Check_downloads_wrong_and_missing_files_and_leaves_the_correct_one()
    {
        // ok.txt matches, size.txt differs in length, content.bin has the same length but other
        // bytes, and new file.bin, with a space in its name, is missing: 3 of the 4 files must be
        // fetched.
        string served = Folder(), game = Folder();
        Write(served, "ok.txt", "same");
        Write(served, "size.txt", "server copy");
        Write(served, "data/content.bin", "AAAA");
        Write(served, "data/new file.bin", "new");
        Write(game, "ok.txt", "same");
        Write(game, "size.txt", "short");
        Write(game, "data/content.bin", "BBBB");
        var old = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // An old timestamp on the matching file shows afterwards that it was left untouched rather
        // than rewritten.
        File.SetLastWriteTimeUtc(Path.Combine(game, "ok.txt"), old);

        await using var server = await StandIn.Start("--Files", served);
        var updater = new Updater(server.Url, game);
        var m = await updater.GetManifest(default);
        // As CheckUpdates does: the launcher is checked first; this manifest names none.
        Assert.False(await updater.UpdateSelf(m, default));
        var reports = new Reports();
        Assert.Equal(3, await updater.Run(m, reports, default));

        foreach (var rel in new[] { "ok.txt", "size.txt", "data/content.bin", "data/new file.bin" })
            Assert.Equal(File.ReadAllBytes(Path.Combine(served, rel)), File.ReadAllBytes(Path.Combine(game, rel)));
        Assert.Equal(old, File.GetLastWriteTimeUtc(Path.Combine(game, "ok.txt")));
        // No partial download may remain, and the last report must show completion.
        Assert.Empty(Directory.GetFiles(game, "*.part", SearchOption.AllDirectories));
        Assert.Equal(1, reports.All[^1].Fraction);
    }

    [Fact]
    public async Task Manifest_carries_the_launcher_entry_when_the_server_names_one()
    {
        string served = Folder(), bin = Folder();
        Write(bin, "LorneTor.exe", "launcher build");
        await using var server = await StandIn.Start("--Files", served, "--Launcher", Path.Combine(bin, "LorneTor.exe"));
        var m = await new Updater(server.Url, Folder()).GetManifest(default);
        // The size 14 is the byte count of "launcher build", and the hash is taken over the same
        // text.
        Assert.Equal(new ManifestFile("LorneTor.exe", 14,
            Convert.ToHexStringLower(SHA256.HashData("launcher build"u8))), m.launcher);
    }

    [Fact]
    public async Task KeepLocal_keeps_an_existing_file_and_still_downloads_a_missing_one()
    {
        string served = Folder(), game = Folder();
        Write(served, "data/options.ini", "server");
        Write(served, "data/keys.cfg", "server keys");
        Write(game, "data/options.ini", "mine");
        await using var server = await StandIn.Start("--Files", served);
        // Both entries use other separators, extra leading or trailing separators and other letter
        // case, yet still match; options.ini exists and is kept, keys.cfg is missing and is
        // fetched, so the count is 1.
        var updater = new Updater(server.Url, game) { KeepLocal = ["\\DATA\\Options.ini\\", "/data/KEYS.cfg"] };

        Assert.Equal(1, await updater.Run(await updater.GetManifest(default), new Reports(), default));
        Assert.Equal("mine", File.ReadAllText(Path.Combine(game, "data/options.ini")));
        Assert.Equal("server keys", File.ReadAllText(Path.Combine(game, "data/keys.cfg")));
    }

    [Fact]
    public async Task A_path_outside_the_game_folder_is_refused_before_anything_is_written()
    {
        var game = Folder();
        var updater = new Updater("http://localhost:1", game);
        // A parent-relative path, a rooted path and a name with a colon must each be rejected.
        foreach (var bad in new[] { "../x", Path.GetFullPath("/x"), "data/a:b" })
        {
            var m = new Manifest("1", [new ManifestFile("ok.txt", 1, "00"), new ManifestFile(bad, 1, "00")]);
            await Assert.ThrowsAsync<InvalidDataException>(() => updater.Run(m, new Reports(), default));
        }
        // ok.txt comes first, yet the folder stays empty, so every path is checked before any file
        // is written.
        Assert.Empty(Directory.EnumerateFileSystemEntries(game));
    }

    [Fact]
    public async Task A_stale_manifest_fails_the_run_and_a_cancelled_one_stops()
    {
        string served = Folder(), game = Folder();
        Write(served, "a.bin", "one");
        Write(game, "a.bin", "xyz");
        await using var server = await StandIn.Start("--Files", served);
        var updater = new Updater(server.Url, game);
        var m = await updater.GetManifest(default);
        // The served file changes after the manifest is read, to content of the same length, so
        // only a check of the content can notice.
        Write(served, "a.bin", "two");

        await Assert.ThrowsAsync<InvalidDataException>(() => updater.Run(m, new Reports(), default));
        // After the failure, the game's copy is left as it was.
        Assert.Equal("xyz", File.ReadAllText(Path.Combine(game, "a.bin")));

        using var cts = new CancellationTokenSource();
        cts.Cancel();
        // ThrowsAnyAsync also accepts TaskCanceledException, which derives from
        // OperationCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => updater.Run(m, new Reports(), cts.Token));
    }
}
