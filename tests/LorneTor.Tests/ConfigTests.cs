/*
 * Checks how LauncherConfig loads, saves and cleans launcher.json in the game folder. Setup points
 * that folder at one temporary folder for the whole run. Tests run one at a time, so deleting and
 * rewriting the file here does not disturb other tests.
 */
using System.Text.Json;

namespace LorneTor.Tests;

public class ConfigTests
{
    static string ConfigFile => Path.Combine(LauncherConfig.GameDir, "launcher.json");

    [Fact]
    public void First_run_writes_defaults_and_a_malformed_file_is_overwritten()
    {
        // Removing the file forces the first-run path, where Load writes the defaults back to
        // disk.
        File.Delete(ConfigFile);
        var cfg = LauncherConfig.Load();
        Assert.Equal("auto", cfg.Region);
        // The password goes to this server, so the default is encrypted.
        Assert.StartsWith("https://", cfg.Server);
        using (var doc = JsonDocument.Parse(File.ReadAllText(ConfigFile)))
            Assert.Equal(cfg.Server, doc.RootElement.GetProperty("Server").GetString());

        // A truncated JSON object: Load falls back to the defaults and overwrites the file instead
        // of throwing.
        File.WriteAllText(ConfigFile, "{ \"Region\": ");
        cfg = LauncherConfig.Load();
        Assert.Equal(new LauncherConfig().Server, cfg.Server);
        using (var doc = JsonDocument.Parse(File.ReadAllText(ConfigFile)))
            Assert.Equal("auto", doc.RootElement.GetProperty("Region").GetString());
    }

    [Fact]
    public void Save_then_Load_keeps_settings_and_leaves_derived_values_out()
    {
        var cfg = new LauncherConfig
        {
            Region = "sa", Language = "de", LastLogin = "player_1",
            KeepLocal = ["Data/options.ini"], AutoRegion = "us"
        };
        cfg.Save();
        var text = File.ReadAllText(ConfigFile);
        // Derived properties must not reach the saved JSON, which is why AutoRegion, set before
        // Save, comes back null.
        foreach (var derived in new[] { "BaseUrl", "DisplayName", "RegionDisplay", "AutoRegion" })
            Assert.DoesNotContain(derived, text);

        var back = LauncherConfig.Load();
        Assert.Equal(("sa", "de", "player_1"), (back.Region, back.Language, back.LastLogin));
        Assert.Equal(["Data/options.ini"], back.KeepLocal);
        Assert.Null(back.AutoRegion);
    }

    [Fact]
    public void Scrub_takes_the_server_url_authority_and_host_out()
    {
        var cfg = new LauncherConfig { Server = "http://launcher.test.invalid:8080/" };
        var text = cfg.Scrub("GET http://launcher.test.invalid:8080/launcher failed; " +
                             "connect launcher.test.invalid:8080; host LAUNCHER.test.invalid");
        Assert.DoesNotContain("test.invalid", text, StringComparison.OrdinalIgnoreCase);
        // The scheme with its authority, the bare host:port and the host in another letter case
        // are each replaced by the same phrase, while the path after the authority stays.
        Assert.Equal("GET o servidor/launcher failed; connect o servidor; host o servidor", text);
    }
}
