/*
 * Brings a game folder in line with a server manifest. Callers fetch it with GetManifest and pass
 * it to UpdateSelf and to Run. UpdateSelf swaps in a new launcher executable when its hash
 * differs. Run checks files by size and SHA-256 and downloads the mismatches in parallel into
 * .part files, each renamed over the original only after verification. SafePath confines manifest
 * paths to the game folder, and ReportThrottle rate-limits progress from the parallel workers.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json.Serialization;

namespace LorneTor;

public sealed record ManifestFile(string path, long size, string sha256);
public sealed record Manifest(string version, List<ManifestFile> files, ManifestFile? launcher = null);
// Fraction is 0-1; Downloading is set while file bytes are being fetched
public sealed record UpdateProgress(string Message, double Fraction, bool Downloading = false);

/// <summary>
/// Manifest-driven updater: fetches launcher/manifest.json, diffs against local files
/// by size+SHA-256, downloads only what changed (parallel), never touches anything else.
/// Because it deletes nothing else, exe location/name and the log/saves folders are safe by construction.
/// </summary>
public sealed class Updater
{
    readonly string baseUrl;

    // Files whose local version must never be overwritten during the update.
    public IReadOnlyCollection<string> KeepLocal { get; set; } = Array.Empty<string>();
    /// <summary>
    /// Both sides are normalized before an ordinal case-insensitive match, so "\bin\x.dll" and
    /// "bin/x.dll/" count as the same entry.
    /// </summary>
    bool Kept(string rel) => KeepLocal.Any(k => string.Equals(k.Replace('\\', '/').Trim('/'), rel.Replace('\\', '/').Trim('/'), StringComparison.OrdinalIgnoreCase));

    readonly string gameDir;
    /// <summary>
    /// One client serves every request, including concurrent downloads; the ten-minute timeout
    /// applies per request and surfaces as TaskCanceledException, which IsTransient treats as
    /// retryable.
    /// </summary>
    readonly HttpClient http = new() { Timeout = TimeSpan.FromMinutes(10) };
    public const int ParallelDownloads = 8;

    public Updater(string baseUrl, string gameDir)
    {
        this.baseUrl = baseUrl;
        this.gameDir = Path.GetFullPath(gameDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    public async Task<Manifest> GetManifest(CancellationToken ct)
    {
        var json = await http.GetStringAsync(baseUrl + "/launcher/manifest.json", ct);
        // Property names match case-insensitively; a JSON literal null deserializes to null and is
        // turned into an exception.
        return System.Text.Json.JsonSerializer.Deserialize<Manifest>(json, new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true })
            ?? throw new InvalidDataException("manifesto vazio");
    }

    string SafePath(string rel)
    {
        // Empty, rooted and colon-containing paths are rejected before resolution, which also
        // excludes drive-relative forms such as "C:file".
        if (string.IsNullOrWhiteSpace(rel) || Path.IsPathRooted(rel) || rel.Contains(':')) throw new InvalidDataException("caminho invalido no manifesto: " + rel);
        var full = Path.GetFullPath(Path.Combine(gameDir, rel));
        // Checked after GetFullPath collapses ".." segments, so "../x" fails here; a path
        // resolving to the game folder itself also fails because it lacks the trailing separator.
        if (!full.StartsWith(gameDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("caminho fora da pasta do jogo: " + rel);
        return full;
    }

    static async Task<string> Sha256(string path, CancellationToken ct)
    {
        await using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 20, useAsync: true);
        var h = await SHA256.HashDataAsync(fs, ct);
        return Convert.ToHexString(h).ToLowerInvariant();
    }

    static bool IsTransient(Exception ex) => ex is HttpRequestException or IOException or TaskCanceledException or System.Net.Sockets.SocketException;

    // Self-update: if the manifest carries our own SHA-256 and it differs from the running
    // exe, download it to a .part, swap the files, and ask the caller to restart. Windows lets
    // a running exe be renamed but not overwritten, hence rename-current-then-move.
    public async Task<bool> UpdateSelf(Manifest m, CancellationToken ct)
    {
        var self = Environment.ProcessPath;
        if (m.launcher == null || string.IsNullOrEmpty(self) || !File.Exists(self)) return false;
        if (Kept(Path.GetFileName(self))) return false; // player opted to keep their own launcher build
        // A matching hash means the running build is current, so nothing is downloaded.
        if (string.Equals(await Sha256(self, ct), m.launcher.sha256, StringComparison.OrdinalIgnoreCase)) return false;
        var part = self + ".part";
        // The launcher path is escaped as one segment, unlike game files in Run, which escape each
        // segment separately.
        using (var resp = await http.GetAsync(baseUrl + "/launcher/files/" + Uri.EscapeDataString(m.launcher.path), HttpCompletionOption.ResponseHeadersRead, ct))
        {
            resp.EnsureSuccessStatusCode();
            await using var src = await resp.Content.ReadAsStreamAsync(ct);
            await using var dst = new FileStream(part, FileMode.Create, FileAccess.Write, FileShare.None, 1 << 20, useAsync: true);
            await src.CopyToAsync(dst, ct);
        }
        // Verification happens before any rename, so a bad download leaves the running executable
        // untouched.
        if (!string.Equals(await Sha256(part, ct), m.launcher.sha256, StringComparison.OrdinalIgnoreCase))
        {
            File.Delete(part);
            throw new InvalidDataException("launcher novo corrompido no download");
        }
        var old = Path.Combine(Path.GetDirectoryName(self)!, "LorneTor.old.exe");
        // Order matters: the stale backup is removed first so the rename cannot collide, then the
        // new file takes the original name; returning true tells the caller to restart.
        if (File.Exists(old)) File.Delete(old);
        File.Move(self, old);   // displacing a live exe is allowed
        File.Move(part, self);
        return true;
    }

    public static void CleanupOldLauncher()
    {
        try
        {
            var self = Environment.ProcessPath;
            if (self == null) return;
            var old = Path.Combine(Path.GetDirectoryName(self)!, "LorneTor.old.exe");
            // Errors are swallowed, so a backup that is still locked is simply retried on the next
            // start.
            if (File.Exists(old)) File.Delete(old); // previous run has exited by now
        }
        catch { }
    }

    /// <summary>
    /// Returns how many files were downloaded; zero means every checked file already matched.
    /// </summary>
    public async Task<int> Run(Manifest m, IProgress<UpdateProgress> progress, CancellationToken ct)
    {
        // Hash existing files in parallel.
        var entries = m.files.Select(f => (f, local: SafePath(f.path))).ToList();
        // A kept file is only skipped when it exists locally; a missing one is still downloaded.
        entries.RemoveAll(x => Kept(x.f.path) && File.Exists(x.local)); // player opted to keep their local version
        var todo = new ConcurrentBag<ManifestFile>();
        int checkedCount = 0;
        var throttle = new ReportThrottle(progress); // 15 Hz max; completion always goes through
        // Hashing uses between two and eight workers, e.g. 16 cores gives 8 and a single core
        // gives 2.
        await Parallel.ForEachAsync(entries,
            new ParallelOptions { MaxDegreeOfParallelism = Math.Clamp(Environment.ProcessorCount, 2, 8), CancellationToken = ct },
            async (x, c) =>
            {
                // The cheap size check runs first, so files with a wrong length are queued without
                // being hashed.
                bool ok = File.Exists(x.local) && new FileInfo(x.local).Length == x.f.size;
                if (ok) ok = string.Equals(await Sha256(x.local, c), x.f.sha256, StringComparison.OrdinalIgnoreCase);
                if (!ok) todo.Add(x.f);
                var n = Interlocked.Increment(ref checkedCount);
                throttle.Report(Lang.T("verifying_n", n, entries.Count), (double)n / entries.Count);
            });
        var downloads = todo.OrderByDescending(f => f.size).ToList(); // biggest-first so the pool stays busy to the end
        long total = downloads.Sum(f => f.size), done = 0;
        var clock = Stopwatch.StartNew();
        await Parallel.ForEachAsync(downloads, new ParallelOptions { MaxDegreeOfParallelism = ParallelDownloads, CancellationToken = ct }, async (f, c) =>
        {
            var local = SafePath(f.path);
            Directory.CreateDirectory(Path.GetDirectoryName(local)!);
            var part = local + ".part";
            // Each path segment is escaped separately so the slashes stay URL separators.
            var url = baseUrl + "/launcher/files/" + string.Join('/', f.path.Split('/').Select(Uri.EscapeDataString));
            // Retry whole file on transient network errors.
            for (int attempt = 1; ; attempt++)
            {
                // Bytes counted in this attempt, so a failed attempt can take them back out of
                // done.
                long got = 0;
                try
                {
                    using (var resp = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, c))
                    {
                        resp.EnsureSuccessStatusCode();
                        await using var src = await resp.Content.ReadAsStreamAsync(c);
                        await using var dst = new FileStream(part, FileMode.Create, FileAccess.Write, FileShare.None, 1 << 20, useAsync: true);
                        var buf = new byte[1 << 18];
                        int n;
                        while ((n = await src.ReadAsync(buf, c)) > 0)
                        {
                            await dst.WriteAsync(buf.AsMemory(0, n), c);
                            got += n;
                            var now = Interlocked.Add(ref done, n);
                            // Average rate in MiB/s since downloads began; the 1 ms floor avoids
                            // division by zero at the start.
                            double mbps = now / 1048576.0 / Math.Max(clock.Elapsed.TotalSeconds, 0.001);
                            // A zero total is reported as complete instead of dividing by zero.
                            throttle.Report(Lang.T("downloading", (now / 1048576.0).ToString("N0"), (total / 1048576.0).ToString("N0"), mbps.ToString("N1")), total == 0 ? 1 : (double)now / total, downloading: true);
                        }
                    }
                    // A mismatch is not transient, so it escapes the retry filter and fails the
                    // whole run.
                    if (!string.Equals(await Sha256(part, c), f.sha256, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("manifesto do servidor desatualizado: " + f.path + " (o arquivo no servidor nao confere com o SHA-256 do manifesto)");
                    File.Move(part, local, overwrite: true);
                    break;
                }
                catch (Exception ex) when (attempt < 6 && !c.IsCancellationRequested && IsTransient(ex))
                {
                    // Up to six attempts in total; the rollback keeps the shared byte count and
                    // speed figure from double-counting retried bytes.
                    Interlocked.Add(ref done, -got);
                    try { File.Delete(part); } catch { }
                    // Backoff doubles per attempt and is capped at 30 s: 2, 4, 8, 16, then 30
                    // seconds.
                    await Task.Delay(TimeSpan.FromSeconds(Math.Min(30, 1 << attempt)), c);
                }
            }
        });
        return downloads.Count;
    }

    /// <summary>Coalesces progress reports so the UI is never flooded by parallel download loops.</summary>
    sealed class ReportThrottle(IProgress<UpdateProgress> inner)
    {
        long last;

        public void Report(string msg, double fraction, bool downloading = false)
        {
            var now = Environment.TickCount64;
            var last = Interlocked.Read(ref this.last);
            // Reports arriving within 66 ms of the previous one are dropped unless complete; e.g.
            // with last at 1000, now 1050 is dropped and now 1070 passes.
            if (fraction < 1 && now - last < 66) return; // ~15 Hz
            // When two workers pass at once, only the one whose compare-exchange wins reports, but
            // a completion report (fraction 1) is forwarded even if it loses.
            if (Interlocked.CompareExchange(ref this.last, now, last) != last && fraction < 1) return;
            inner.Report(new UpdateProgress(msg, fraction, downloading));
        }
    }
}
