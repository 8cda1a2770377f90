// Stand-in for the game's server, not the real one: a plain ASP.NET Core app that serves only
// what the launcher calls (manifest and files, ping, panel), built from a folder of game files.
using System.Security.Cryptography;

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
        return app;
    }

    static ManifestEntry Entry(string path, string file)
    {
        using var fs = File.OpenRead(file);
        return new(path, fs.Length, Convert.ToHexStringLower(SHA256.HashData(fs)));
    }
}

internal sealed record ManifestEntry(string path, long size, string sha256);
