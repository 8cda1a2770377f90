/*
 * Talks to the server's HTTP API: login and registration post the credentials as JSON, and the
 * region calls read and set the matchmaking region. Login and Register share Post, which turns
 * transport failures into a localized "no server" ApiException and turns error statuses into
 * messages that ReadDetail picks. The region calls return null or false on failure so callers can
 * fall back, but they let cancellation of the caller's token propagate. One HttpClient with a
 * 30-second timeout serves the whole instance.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Net;
using System.Text.Json;

namespace LorneTor;

/// <summary>
/// Property names must match the server's snake_case JSON keys, because the web defaults used by
/// the JSON helpers relax only letter case, not underscores.
/// </summary>
public sealed record LoginResult(string account_id, string credential, string game_password, long expires_in);
public sealed record RegionInfo(string key, string name, string host, int port, bool healthy);
public sealed record RegionList(bool enabled, string auto, string selected, List<RegionInfo> regions);

public sealed class ApiException : Exception
{
    public ApiException(string message) : base(message) { }
}

/// <summary>Diálogo com a API do servidor.</summary>
public sealed class Api
{
    private readonly HttpClient http;
    private readonly string baseUrl;

    public Api(string baseUrl)
    {
        this.baseUrl = baseUrl;
        // When this timeout expires, the call throws TaskCanceledException while the caller's
        // token is still uncancelled, and Post maps that to the "no server" message.
        http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    }

    public Task<LoginResult> Login(string login, string password, CancellationToken ct) =>
        Post<LoginResult>("/panel/api/login", login, password, ct);
    public Task Register(string login, string password, CancellationToken ct) =>
        Post<JsonElement>("/panel/api/register", login, password, ct);

    /// <summary>Catálogo de regiões. null se indisponível.</summary>
    public async Task<RegionList?> GetRegions(CancellationToken ct)
    {
        try
        {
            var r = await http.GetFromJsonAsync<RegionList>(baseUrl + "/launcher/regions", ct);
            // A null reply, a disabled catalog or an empty region list all become null; for
            // example, enabled with zero regions gives null.
            return r is { enabled: true, regions.Count: > 0 } ? r : null;
        }
        catch (Exception e) when (e is not OperationCanceledException || !ct.IsCancellationRequested)
        { return null; }
    }

    /// <summary>Escolher região ('auto' = automático).</summary>
    public async Task<bool> SetRegion(string region, CancellationToken ct)
    {
        try
        {
            using var r = await http.PostAsJsonAsync(baseUrl + "/launcher/region",
                new { region }, ct);
            return r.IsSuccessStatusCode;
        }
        catch (Exception e) when (e is not OperationCanceledException || !ct.IsCancellationRequested)
        { return false; }
    }

    // -- Internos -------------------------------------------------------

    private async Task<T> Post<T>(string path, string login, string password, CancellationToken ct)
    {
        // The send sits alone inside the try, so that transport failures and timeouts map to
        // s_noserver while HTTP error statuses get their own messages below; a cancel propagates.
        HttpResponseMessage r;
        try
        {
            r = await http.PostAsJsonAsync(baseUrl + path, new { login, password }, ct);
        }
        catch (Exception e) when (e is HttpRequestException ||
                                   (e is TaskCanceledException && !ct.IsCancellationRequested))
        {
            throw new ApiException(Lang.T("s_noserver"));
        }
        using (r)
        {
            if (!r.IsSuccessStatusCode)
                throw new ApiException(await ReadDetail(r));
            return (await r.Content.ReadFromJsonAsync<T>(ct))!;
        }
    }

    /// <summary>
    /// The status-specific mapping applies only when the body is a JSON object with a string
    /// "detail". A non-JSON body, a non-object root or a missing detail throws or falls through to
    /// the fallback at the end.
    /// </summary>
    private static async Task<string> ReadDetail(HttpResponseMessage r)
    {
        try
        {
            using var doc = JsonDocument.Parse(await r.Content.ReadAsStringAsync());
            if (doc.RootElement.TryGetProperty("detail", out var d) &&
                d.ValueKind == JsonValueKind.String)
            {
                var detail = d.GetString()!;
                // For example, a 400 whose detail contains neither matched word falls to the bare
                // 400 arm and gives e_pass_min.
                return (int)r.StatusCode switch
                {
                    401 => Lang.T("e_bad_login"),
                    403 when detail.Contains("banida", StringComparison.OrdinalIgnoreCase) => Lang.T("e_banned"),
                    409 => Lang.T("e_exists"),
                    400 when detail.Contains("Usuário", StringComparison.OrdinalIgnoreCase) => Lang.T("e_user_len"),
                    400 when detail.Contains("máximo", StringComparison.OrdinalIgnoreCase) => Lang.T("e_pass_max"),
                    400 => Lang.T("e_pass_min"),
                    429 => Lang.T("e_rate"),
                    _ => Lang.T("e_server", (int)r.StatusCode),
                };
            }
        }
        catch { }
        // Without a usable detail, 429 still gets e_rate; for example, a 502 HTML page gives
        // e_server with 502.
        return r.StatusCode == HttpStatusCode.TooManyRequests ? Lang.T("e_rate")
                                                              : Lang.T("e_server", (int)r.StatusCode);
    }
}
