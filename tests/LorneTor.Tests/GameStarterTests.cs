/*
 * Starts a scripted game through GameStarter and checks the record it leaves. It also covers a
 * missing executable, writing the language into the game's save files, and ShortPath. All of this
 * uses the shared temporary game folder, and Lang is reset to index 0 afterwards because it is
 * static.
 */
using System.Text.Json.Nodes;

namespace LorneTor.Tests;

public class GameStarterTests
{
    static string GameDir => LauncherConfig.GameDir;

    [Fact]
    public async Task Play_starts_the_game_with_the_session_and_keeps_the_device_id()
    {
        var exe = Path.Combine(GameDir, "stand-in-game.sh");
        // GameExe names a file in the game folder, so the script is copied there from the test
        // output; the record it leaves is read back below.
        File.Copy(Path.Combine(Path.GetDirectoryName(typeof(GameStarterTests).Assembly.Location)!, "stand-in-game.sh"), exe, true);
        await using var server = await StandIn.Start();
        // Saved and reloaded so that BaseUrl, a derived value not stored in the file, is computed
        // from the saved Server.
        new LauncherConfig { Server = server.Url + "/", GameExe = "stand-in-game.sh" }.Save();
        var cfg = LauncherConfig.Load();
        var api = new Api(cfg.BaseUrl);
        await api.Register("player_9", "password9", default);
        var session = await api.Login("player_9", "password9", default);

        await GameStarter.StartAsync(cfg, session);
        var first = File.ReadAllLines(Path.Combine(GameDir, "_game_record.txt"));
        // The first eight recorded lines are the switches in this order; the device id is taken
        // from the record because it is generated, then checked for its aldador prefix and 32 hex
        // digits.
        Assert.Equal(["-EnvironmentSwitcherUrl", server.Url + "/", "-DeviceId", first[3],
            "-Credential", session.credential, "-Password", session.game_password], first[..8]);
        Assert.Matches("^aldador[0-9a-f]{32}$", first[3]);
        // The two further recorded lines must be the same 48-digit hex value.
        Assert.Matches("^[0-9a-f]{48}$", first[8]);
        Assert.Equal(first[8], first[9]);
        // Neither helper file may be left in the game folder after a start.
        Assert.False(File.Exists(Path.Combine(GameDir, "_args.txt")));
        Assert.False(File.Exists(Path.Combine(GameDir, "_launch.token")));

        await GameStarter.StartAsync(cfg, session);
        // A second start must reuse the recorded device id, not make a new one.
        Assert.Equal(first[3], File.ReadAllLines(Path.Combine(GameDir, "_game_record.txt"))[3]);
    }

    [Fact]
    public async Task A_missing_game_executable_starts_nothing()
    {
        var cfg = new LauncherConfig { GameExe = "no-such-game.sh" };
        // The missing file is found before anything is written, so no _args.txt appears.
        await Assert.ThrowsAsync<FileNotFoundException>(() =>
            GameStarter.StartAsync(cfg, new LoginResult("1", "credential", "password", 60)));
        Assert.False(File.Exists(Path.Combine(GameDir, "_args.txt")));
    }

    [Fact]
    public void Game_language_goes_into_the_save_files()
    {
        var data = Path.Combine(GameDir, "aldador_data");
        if (Directory.Exists(data)) Directory.Delete(data, true);
        JsonObject Read(string save, string file) =>
            (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(data, save, "local", file)))!;
        try
        {
            // No save yet: the default one is made, and localStorage only where it exists.
            Lang.Set(Lang.Detect("pt-BR"));
            GameStarter.ApplyGameLanguage();
            // pt-BR is expected to be written as the game code pt.
            Assert.Equal("pt", (string?)Read("76561198000000001", "MyLocalStorage")["language"]);
            Assert.False(File.Exists(Path.Combine(data, "76561198000000001", "local", "localStorage")));

            Directory.CreateDirectory(Path.Combine(data, "123", "local"));
            File.WriteAllText(Path.Combine(data, "123", "local", "MyLocalStorage"), "{\"volume\": 3, \"language\": \"en\"}");
            File.WriteAllText(Path.Combine(data, "123", "local", "localStorage"), "{\"seen\": true}");
            Directory.CreateDirectory(Path.Combine(data, "456", "local"));
            File.WriteAllText(Path.Combine(data, "456", "local", "MyLocalStorage"), "{corrupt");
            Directory.CreateDirectory(Path.Combine(data, "backup"));

            // zh-TW is expected as zt; existing keys such as volume and seen survive the merge,
            // the unparsable file in 456 stays exactly as it was, and backup, which has no local
            // folder, gets none created.
            Lang.Set(Lang.Detect("zh-TW"));
            GameStarter.ApplyGameLanguage();
            var mine = Read("123", "MyLocalStorage");
            Assert.Equal(("zt", 3), ((string?)mine["language"], (int?)mine["volume"]));
            var local = Read("123", "localStorage");
            Assert.Equal(("zt", true), ((string?)local["language"], (bool?)local["seen"]));
            Assert.Equal("{corrupt", File.ReadAllText(Path.Combine(data, "456", "local", "MyLocalStorage")));
            Assert.False(Directory.Exists(Path.Combine(data, "backup", "local")));
        }
        finally { Lang.Set(0); }
    }

    [Fact]
    public void ShortPath_keeps_a_folder_that_fits_and_refuses_a_missing_one()
    {
        // An existing folder that fits comes back unchanged apart from any trailing separator.
        Assert.Equal(Path.TrimEndingDirectorySeparator(GameDir), ShortPath.ForGame(GameDir));
        Assert.Throws<DirectoryNotFoundException>(() => ShortPath.ForGame(Path.Combine(GameDir, "missing")));
    }
}
