// Stand-in for the game's server, not the real one: a plain ASP.NET Core app that serves only
// what the launcher calls (manifest and files, ping, panel, accounts, regions), built from a
// folder of game files; accounts and the chosen region live in memory.
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace LorneTor;

public static class GameServer
{
    public static void Main(string[] args) => Create(args).Run();

    /// <summary>Settings come from appsettings.json beside the server and the command line.</summary>
    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = Path.GetDirectoryName(typeof(GameServer).Assembly.Location)
        }).Build();
        var cfg = app.Configuration;
        // Game files folder, relative to the working folder; the launcher file is optional.
        var files = Path.GetFullPath(cfg["Files"] ?? "files");
        var launcher = string.IsNullOrEmpty(cfg["Launcher"]) ? null : Path.GetFullPath(cfg["Launcher"]!);

        app.MapGet("/", () => "ok");
        app.MapGet("/panel", () => Results.Content(
            "<html><body><h1>Painel</h1><p>Painel de conta (servidor de teste).</p></body></html>", "text/html"));

        // Built on each request, so a changed folder shows at once.
        app.MapGet("/launcher/manifest.json", () => Results.Json(new
        {
            version = cfg["Version"],
            files = Directory.Exists(files)
                ? Directory.EnumerateFiles(files, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal)
                    .Select(f => Entry(Path.GetRelativePath(files, f).Replace('\\', '/'), f)).ToList()
                : [],
            launcher = launcher == null ? null : Entry(Path.GetFileName(launcher), launcher)
        }));

        app.MapGet("/launcher/files/{**path}", (string path) =>
        {
            if (launcher != null && path == Path.GetFileName(launcher))
                return Results.File(launcher, "application/octet-stream");
            var full = Path.GetFullPath(Path.Combine(files, path));
            // Nothing outside the folder is served.
            return full.StartsWith(files + Path.DirectorySeparatorChar) && File.Exists(full)
                ? Results.File(full, "application/octet-stream") : Results.NotFound();
        });

        // Contas em memória: login -> (id, senha); falhas recentes por login.
        var accounts = new Dictionary<string, (string Id, string Password)>(StringComparer.OrdinalIgnoreCase);
        var failures = new Dictionary<string, List<DateTime>>(StringComparer.OrdinalIgnoreCase);
        var banned = cfg.GetSection("Banned").Get<string[]>() ?? [];
        int failLimit = cfg.GetValue("FailLimit", 5);
        var failWindow = TimeSpan.FromSeconds(cfg.GetValue("FailWindowSeconds", 60));

        app.MapPost("/panel/api/register", (Credentials c) =>
        {
            var password = c.password ?? "";
            if (!Regex.IsMatch(c.login ?? "", "^[A-Za-z0-9_]{3,24}$"))
                return Detail(400, "Usuário deve ter de 3 a 24 letras, números ou _");
            if (password.Length < 8) return Detail(400, "A senha precisa de pelo menos 8 caracteres");
            if (password.Length > 128) return Detail(400, "A senha pode ter no máximo 128 caracteres");
            lock (accounts)
            {
                if (accounts.ContainsKey(c.login!)) return Detail(409, "Esse login já existe");
                accounts[c.login!] = ((accounts.Count + 1).ToString(), password);
            }
            return Results.Json(new { ok = true });
        });

        app.MapPost("/panel/api/login", (Credentials c) =>
        {
            var login = c.login ?? "";
            (string Id, string Password) account;
            lock (accounts)
            {
                var now = DateTime.UtcNow;
                var fails = failures.GetValueOrDefault(login) ?? [];
                fails.RemoveAll(t => now - t > failWindow);
                if (fails.Count >= failLimit) return Detail(429, "Muitas tentativas; aguarde um pouco");
                if (!accounts.TryGetValue(login, out account) || account.Password != c.password)
                {
                    fails.Add(now);
                    failures[login] = fails;
                    return Detail(401, "Login ou senha incorretos");
                }
            }
            if (banned.Contains(login, StringComparer.OrdinalIgnoreCase)) return Detail(403, "Conta banida");
            // Credencial e senha do jogo novas a cada login.
            return Results.Json(new
            {
                account_id = account.Id,
                credential = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24)),
                game_password = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(12)),
                expires_in = 3600
            });
        });

        // Regions from the settings; an empty Host or a Port of 0 means this server itself, so the
        // launcher's TCP ping reaches something.
        var selected = "auto";
        List<RegionEntry> Regions(HttpContext ctx) => cfg.GetSection("Regions:List").GetChildren()
            .Select(r => new RegionEntry(r["Key"] ?? "", r["Name"] ?? "",
                string.IsNullOrEmpty(r["Host"]) ? ctx.Request.Host.Host : r["Host"]!,
                r.GetValue("Port", 0) is > 0 and var port ? port : ctx.Connection.LocalPort,
                r.GetValue("Healthy", true))).ToList();

        app.MapGet("/launcher/regions", (HttpContext ctx) =>
        {
            var regions = Regions(ctx);
            return Results.Json(new
            {
                enabled = cfg.GetValue("Regions:Enabled", true),
                auto = regions.FirstOrDefault(r => r.healthy)?.key,
                selected,
                regions
            });
        });

        app.MapPost("/launcher/region", (RegionChoice c, HttpContext ctx) =>
        {
            if (c.region != "auto" && !Regions(ctx).Any(r => r.key == c.region))
                return Detail(400, "Região desconhecida");
            selected = c.region;
            return Results.Json(new { selected });
        });
        return app;
    }

    static IResult Detail(int status, string detail) => Results.Json(new { detail }, statusCode: status);

    static ManifestEntry Entry(string path, string file)
    {
        using var fs = File.OpenRead(file);
        return new(path, fs.Length, Convert.ToHexStringLower(SHA256.HashData(fs)));
    }
}

internal sealed record ManifestEntry(string path, long size, string sha256);
internal sealed record Credentials(string? login, string? password);
internal sealed record RegionEntry(string key, string name, string host, int port, bool healthy);
internal sealed record RegionChoice(string region);
