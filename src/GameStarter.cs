using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LorneTor;

/// <summary>Sobe o ModernCombatVersus.exe com a autenticação via argumentos.</summary>
public static class GameStarter
{
    /// <summary>Pasta onde o jogo roda de fato.</summary>
    private static string? runtimeDir;

    /// <summary>
    /// This is computed once and cached for the process lifetime.
    /// </summary>
    public static string RuntimeGameDir =>
        runtimeDir ??= ShortPath.ForGame(LauncherConfig.GameDir);

    /// <summary>ID de dispositivo do jogo (aldador + 32 hex), guardado ao lado do jogo.</summary>
    private static string DeviceId()
    {
        var path = Path.Combine(LauncherConfig.GameDir, ".aldador-client-device-id");
        try
        {
            if (File.Exists(path))
            {
                var id = File.ReadAllText(path).Trim();
                // "aldador" plus 32 hex characters gives 39 characters; any other content is
                // regenerated.
                if (id.StartsWith("aldador") && id.Length == 39) return id;
            }
        }
        catch { }
        var fresh = "aldador" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        // This write is outside the try, so a read-only game folder throws to the caller.
        File.WriteAllText(path, fresh);
        return fresh;
    }

    /// <summary>O jogo está aberto (processo deste jogo e com janela).</summary>
    public static bool IsRunning(LauncherConfig cfg)
    {
        // Both the install path and the runtime path count as this game, because the game may run
        // from the path that ShortPath.ForGame returns.
        var exes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            Path.GetFullPath(Path.Combine(LauncherConfig.GameDir, cfg.GameExe))
        };
        try { exes.Add(Path.GetFullPath(Path.Combine(RuntimeGameDir, cfg.GameExe))); }
        catch { }
        // Processes are matched by name first, then by full path, so that a same-named executable
        // elsewhere is ignored.
        foreach (var p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(cfg.GameExe)))
        {
            using (p)
            try
            {
                var path = p.MainModule?.FileName;
                if (path == null) continue;
                bool ours = exes.Contains(path);
                bool windowed = p.MainWindowHandle != IntPtr.Zero;
                if (ours && windowed)
                    return true;
            }
            catch (Exception x)
                when (x is Win32Exception or UnauthorizedAccessException or InvalidOperationException)
            { continue; }
            catch { return true; }
        }
        return false;
    }

    /// <summary>Escreve o idioma do launcher no save do jogo antes de abrir
    /// (MyLocalStorage sempre; localStorage só se já existir).</summary>
    public static void ApplyGameLanguage()
    {
        var data = Path.Combine(LauncherConfig.GameDir, "aldador_data");
        // Only all-digit folder names count as save folders.
        var saves = Directory.Exists(data)
            ? Directory.GetDirectories(data).Where(d => Path.GetFileName(d).All(char.IsDigit)).ToList()
            : new List<string>();
        if (saves.Count == 0)
            saves.Add(Path.Combine(data, ShortPath.DefaultSteamId));   // 1ª execução
        foreach (var save in saves)
        {
            try
            {
                var local = Path.Combine(save, "local");
                Directory.CreateDirectory(local);
                SetLanguageKey(Path.Combine(local, "MyLocalStorage"), create: true);
                SetLanguageKey(Path.Combine(local, "localStorage"), create: false);
            }
            catch { }
        }
    }

    private static void SetLanguageKey(string file, bool create)
    {
        var root = new JsonObject();
        if (File.Exists(file))
        {
            // Valid JSON that is not an object is replaced by an empty object; a parse failure
            // leaves the file untouched.
            try { root = JsonNode.Parse(File.ReadAllText(file)) as JsonObject ?? new JsonObject(); }
            catch { return; }   // corrompido: não mexe
        }
        else if (!create) return;
        root["language"] = Lang.GameCode;
        // The content is written to a temp file and then moved over the original, so the game
        // never reads a half-written save.
        var tmp = file + ".tmp";
        File.WriteAllText(tmp, root.ToJsonString(
            new JsonSerializerOptions { WriteIndented = true }));
        File.Move(tmp, file, overwrite: true);  // renomeação atômica
    }

    /// <summary>Escreve a sessão em um arquivo de argumentos e abre o jogo.</summary>
    public static async Task StartAsync(
        LauncherConfig cfg, LoginResult login, Action<string>? argsWritten = null)
    {
        if (IsRunning(cfg))
            throw new InvalidOperationException(Lang.T("s_running"));

        var runtime = RuntimeGameDir;
        var gameExe = Path.Combine(runtime, cfg.GameExe);
        if (!File.Exists(gameExe))
            throw new FileNotFoundException("Executavel do jogo nao encontrado: " + cfg.GameExe);

        ApplyGameLanguage();
        // The credentials go in a file rather than on the command line; they are written as one
        // argument per line.
        var argsFile = Path.Combine(runtime, "_args.txt");
        var args = new[]
        {
            "-EnvironmentSwitcherUrl", cfg.BaseUrl + "/",
            "-DeviceId", DeviceId(),
            "-Credential", login.credential,
            "-Password", login.game_password
        };
        var argsText = string.Join("\n", args) + "\n";
        File.WriteAllText(argsFile, argsText);
        // The callback receives the full argument text, including the credential and password.
        argsWritten?.Invoke(argsText);

        // Token de lançamento: vai num arquivo e na variável de ambiente do jogo.
        var tokenFile = Path.Combine(runtime, "_launch.token");
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        File.WriteAllText(tokenFile, token);
        var psi = new ProcessStartInfo(gameExe)
        {
            WorkingDirectory = runtime,
            UseShellExecute = false
        };
        // The token reaches the game both through the environment and through _launch.token.
        psi.Environment["ALDADOR_LAUNCH_TOKEN"] = token;
        using var p = Process.Start(psi) ?? throw new InvalidOperationException("o jogo nao abriu");

        try
        {
            // Espera a janela do jogo aparecer antes de apagar os arquivos
            var until = DateTime.UtcNow.AddSeconds(45);
            // The loop polls every 250 ms for up to 45 seconds, stopping early once a window
            // appears or the game exits.
            while (DateTime.UtcNow < until && !p.HasExited)
            {
                p.Refresh();
                if (p.MainWindowHandle != IntPtr.Zero) break;
                await Task.Delay(250);
            }
            // The extra 10 seconds run even when the game has exited or no window appeared.
            await Task.Delay(10_000);  // folga antes de apagar os arquivos
        }
        finally
        {
            // Both files are deleted even if waiting throws; delete failures are ignored.
            try { File.Delete(argsFile); } catch { }
            try { File.Delete(tokenFile); } catch { }
        }
    }
}
