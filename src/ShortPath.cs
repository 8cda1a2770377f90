using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace LorneTor;

/// <summary>
/// The engine's data path under the game directory (<c>aldador_data/&lt;SteamId&gt;/local</c>) must stay within
/// 99 characters. When the real game directory is too long for that, the launcher runs the game from a
/// shorter NTFS junction (reparse point) that points at the original directory.
/// </summary>
public static class ShortPath
{
    // Maximum length of the engine's data path
    const int MaxDataPath = 99;

    public const string DefaultSteamId = "76561198000000001";

    // NTFS junction constants (Windows SDK)
    const uint GENERIC_WRITE = 0x40000000;
    const uint FILE_SHARE_READ = 1;
    const uint FILE_SHARE_WRITE = 2;
    const uint FILE_SHARE_DELETE = 4;
    const uint OPEN_EXISTING = 3;
    const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
    const uint FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000;
    const uint FSCTL_SET_REPARSE_POINT = 0x000900A4;
    const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern SafeFileHandle CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

    /// <summary>
    /// Directory the game process should run from. Returns <paramref name="gameDir"/> itself when the
    /// engine's data path fits inside the 99-char limit. Otherwise ensures a short NTFS junction exists
    /// under one of the candidate base directories and returns that instead. Throws if no base directory
    /// is usable.
    /// </summary>
    public static string ForGame(string gameDir)
    {
        var full = Normalize(gameDir);
        if (!Directory.Exists(full)) throw new DirectoryNotFoundException("Pasta do jogo nao encontrada: " + full);
        if (Fits(full)) return full;

        // Keeps the last failure only so it can be attached as the inner exception if every base
        // is rejected.
        Exception? last = null;
        foreach (var baseDir in Bases(full))
        {
            try
            {
                Directory.CreateDirectory(baseDir);
                var link = Path.Combine(baseDir, "run-" + Hash(full));
                // Never junction an ancestor/descendant of the real game directory.
                if (IsInside(link, full) || IsInside(full, link)) continue;
                if (!Fits(link)) continue;            // this base is not short enough to help
                if (EnsureJunction(link, full)) return link;
            }
            catch (Exception ex) { last = ex; }
        }
        throw new InvalidOperationException("A pasta do jogo tem um caminho longo demais para o motor (a pasta de dados precisa ter no maximo 99 caracteres). Instale o jogo em um caminho mais curto, por exemplo C:\\ALDADOR. Game folder path is too long for the engine; install it under a shorter path, e.g. C:\\ALDADOR.", last);
    }

    /// <summary>
    /// The default SteamId stands in for the real one, so the check assumes every id has this same
    /// length; e.g. C:\G gives a 41-char data path.
    /// </summary>
    static bool Fits(string gameDir) => Path.Combine(gameDir, "aldador_data", DefaultSteamId, "local").Length <= MaxDataPath;

    /// <summary>
    /// Candidate base directories for the junction: the user's local application data, the machine-wide
    /// application data, and finally the root of the game folder's own drive.
    /// </summary>
    static IEnumerable<string> Bases(string gameDir)
    {
        var localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        if (!string.IsNullOrEmpty(localData)) yield return Path.Combine(localData, "ALDADOR");
        var commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        if (!string.IsNullOrEmpty(commonData)) yield return Path.Combine(commonData, "ALDADOR");
        var drive = Path.GetPathRoot(gameDir);
        if (!string.IsNullOrEmpty(drive)) yield return Path.Combine(drive, "ALDADOR");
    }

    // 8-char hash of the game path -> one distinct junction per install
    static string Hash(string path) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(path.ToUpperInvariant()))[..4]).ToLowerInvariant();

    static string Normalize(string path) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));

    static bool IsInside(string path, string parent)
    {
        var p = Normalize(path);
        var q = Normalize(parent);
        // The separator is appended so C:\Game2 does not count as inside C:\Game.
        return p.StartsWith(q + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// An existing directory, or any reparse point (including a dangling junction).
    /// </summary>
    static bool Exists(string path)
    {
        // Directory.Exists is false for a dangling junction, so the attribute check catches those;
        // any error counts as not existing.
        try { return Directory.Exists(path) || (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0; }
        catch { return false; }
    }

    static bool IsReparsePoint(string path)
    {
        try { return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0; }
        catch { return false; }
    }

    /// <summary>Resolved target of a junction/symlink, or null if it cannot be resolved (dangling / not a link).</summary>
    static string? Resolve(string link)
    {
        try
        {
            var info = new DirectoryInfo(link).ResolveLinkTarget(true);
            return info == null ? null : Normalize(info.FullName);
        }
        catch { return null; }
    }

    static bool SamePath(string a, string b) => string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Ensures <paramref name="link"/> is a directory junction to <paramref name="target"/>. An existing
    /// reparse point that resolves to the same target, or cannot be resolved, is kept; one that resolves
    /// elsewhere is rebuilt. Returns false if something other than a reparse point already exists there
    /// (a plain directory is never touched).
    /// </summary>
    static bool EnsureJunction(string link, string target)
    {
        if (Exists(link))
        {
            if (!IsReparsePoint(link)) return false;
            var actual = Resolve(link);
            // An unresolvable reparse point is treated as usable and kept, so a dangling link here
            // is returned as-is.
            if (actual == null || SamePath(actual, target)) return true;           // same install's junction
            // Non-recursive delete removes only the link entry, never the contents of the
            // directory it pointed at.
            Directory.Delete(link, false);                                        // wrong target; safe to rebuild
        }
        Directory.CreateDirectory(link);
        try
        {
            SetJunction(link, target);
            return true;
        }
        catch
        {
            // Clean up the empty directory so no half-made junction is left behind.
            try { Directory.Delete(link, false); } catch { }
            throw;
        }
    }

    static void SetJunction(string link, string target)
    {
        // The directory must already exist and be opened with backup semantics, since a plain file
        // open fails on directories; OPEN_REPARSE_POINT opens the link itself rather than
        // following it.
        using var handle = CreateFileW(link, GENERIC_WRITE,
            FILE_SHARE_READ | FILE_SHARE_WRITE | FILE_SHARE_DELETE, IntPtr.Zero,
            OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS | FILE_FLAG_OPEN_REPARSE_POINT, IntPtr.Zero);
        if (handle.IsInvalid) throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Nao foi possivel abrir a pasta para criar a juncao.");

        // The rebuilt reparse buffer places the \??\-prefixed form first (offset 0) as the name
        // the file system follows, and the bare target second as the display name.
        var substituteNameBytes = Encoding.Unicode.GetBytes(@"\??\" + target);
        var printNameBytes = Encoding.Unicode.GetBytes(target);
        // Mount-point reparse data: header(8) + SubstituteNameOffset/Length + PrintNameOffset/Length (8)
        // + PathBuffer (subst\0print\0)
        var dataLen = 8 + substituteNameBytes.Length + 2 + printNameBytes.Length + 2;
        var buffer = new byte[8 + dataLen];
        using (var ms = new MemoryStream(buffer))
        using (var w = new BinaryWriter(ms))
        {
            w.Write(IO_REPARSE_TAG_MOUNT_POINT);
            // ReparseDataLength counts only the bytes after the 8-byte header, so it is dataLen,
            // not buffer.Length; a target longer than about 16K chars would overflow the ushort.
            w.Write((ushort)dataLen);
            w.Write((ushort)0);                         // reserved
            w.Write((ushort)0);                         // SubstituteNameOffset
            w.Write((ushort)substituteNameBytes.Length); // SubstituteNameLength
            w.Write((ushort)(substituteNameBytes.Length + 2)); // PrintNameOffset (past the \0 after subst name)
            w.Write((ushort)printNameBytes.Length);     // PrintNameLength
            w.Write(substituteNameBytes);
            w.Write((ushort)0);                         // null terminator
            w.Write(printNameBytes);
            w.Write((ushort)0);                         // null terminator
        }

        // The buffer is pinned so the GC cannot move it while the native call reads through the
        // raw pointer; freed in finally even when the call fails.
        var pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            if (!DeviceIoControl(handle, FSCTL_SET_REPARSE_POINT, pinned.AddrOfPinnedObject(), buffer.Length, IntPtr.Zero, 0, out _, IntPtr.Zero))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Nao foi possivel criar a juncao de caminho curto.");
        }
        finally { pinned.Free(); }
    }
}
