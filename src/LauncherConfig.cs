/*
 * Keeps the launcher settings, stored as indented JSON in launcher.json in the application's base
 * directory, and derives display text from them. Load falls back to defaults and writes them to
 * disk when the file is missing or cannot be read or parsed. Save swallows write errors. Ignored
 * properties compute the trimmed server URL, whether the host is official, and the region label,
 * which combines the saved Region with AutoRegion set at runtime.
 */
using System.IO;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LorneTor;

/// <summary>Carrega/salva launcher.json ao lado do jogo. Falhas não escalam.</summary>
public sealed class LauncherConfig
{
    public static string GameDir => AppContext.BaseDirectory;

    public string Server { get; set; } = "https://api.game-server.example:8080";
    public string GameExe { get; set; } = "ModernCombatVersus.exe";
    public string PanelUrl { get; set; } = "";
    public string LastLogin { get; set; } = "";
    public string Language { get; set; } = "";
    public List<string> KeepLocal { get; set; } = new();

    /// <summary>Região de matchmaking escolhida: "auto" ou a chave de uma região do servidor.</summary>
    public string Region { get; set; } = "auto";

    public LauncherConfig() { }

    private static string PathFile => Path.Combine(GameDir, "launcher.json");

    public static LauncherConfig Load()
    {
        try
        {
            if (File.Exists(PathFile))
                return JsonSerializer.Deserialize<LauncherConfig>(
                    File.ReadAllText(PathFile), new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true }) ?? new LauncherConfig();
        }
        catch { /* segue com os padrões */ }
        // A file that fails to parse is overwritten here with the defaults.
        var fresh = new LauncherConfig();
        fresh.Save();  // cria o arquivo na primeira execução
        return fresh;
    }

    public void Save()
    {
        // Falha ao salvar não deve escalar pro handler global (derrubaria o launcher)
        try
        {
            File.WriteAllText(PathFile, JsonSerializer.Serialize(
                this, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
    }

    /// <summary>
    /// Trimming the trailing slashes lets paths such as "/launcher/regions" be appended without a
    /// double slash.
    /// </summary>
    [JsonIgnore]
    public string BaseUrl => Server.TrimEnd('/');

    [JsonIgnore]
    public string DisplayName
    {
        get
        {
            // Only an absolute URL whose host ends with the official suffix, compared
            // case-insensitively, gets the North America label; an unparsable URL gets the test
            // label.
            if (Uri.TryCreate(BaseUrl, UriKind.Absolute, out var uri) &&
                uri.Host.EndsWith("game-server.example", StringComparison.OrdinalIgnoreCase))
            {
                return Lang.T("c_region_north_america");
            }
            return Lang.T("c_region_test");
        }
    }

    /// <summary>
    /// An unknown key shows the server's name when that name is non-blank, and the raw key
    /// otherwise; for example, "eu" with no name shows "eu".
    /// </summary>
    public static string RegionLabel(string key, string? serverName = null) => key switch
    {
        "us" => Lang.T("c_region_north_america"),
        "sa" => Lang.T("c_region_south_america"),
        "auto" or "" => Lang.T("c_region_auto"),
        _ => !string.IsNullOrWhiteSpace(serverName) ? serverName! : key
    };

    [JsonIgnore]
    public string? AutoRegion { get; set; }

    [JsonIgnore]
    public string RegionDisplay
    {
        get
        {
            // The order matters: a non-official server always shows the test label, an explicit
            // Region shows its own label, and an auto choice resolved to "us" or "sa" shows that
            // label with an auto suffix.
            if (!IsOfficial) return Lang.T("c_region_test");
            if (Region is not ("auto" or "")) return RegionLabel(Region);
            if (AutoRegion == "us" || AutoRegion == "sa")
                return RegionLabel(AutoRegion) + " (" + Lang.T("c_region_auto") + ")";
            return DisplayName;
        }
    }

    [JsonIgnore]
    private bool IsOfficial =>
        Uri.TryCreate(BaseUrl, UriKind.Absolute, out var uri) &&
        uri.Host.EndsWith("game-server.example", StringComparison.OrdinalIgnoreCase);

    /// <summary>Tira o IP/host do servidor do texto antes de exibir (s_conn_error
    /// e similares embutem {0} com e.Message — HttpRequestException inclui a URL).</summary>
    public string Scrub(string? text)
    {
        if (string.IsNullOrEmpty(text) ||
            !Uri.TryCreate(BaseUrl, UriKind.Absolute, out var server)) return text!;
        // The full URL is replaced first, then host:port, then the bare host, so that the longer
        // forms are removed whole before the host alone could split them.
        foreach (var form in new[] { BaseUrl, server.Authority, server.Host })
            text = text.Replace(form, "o servidor",
                                StringComparison.OrdinalIgnoreCase);
        return text;
    }
}
