/*
 * Drives the launcher's Api class against a StandIn server started fresh in each test, so
 * accounts, login failures and the selected region always start empty. The tests cover signing up
 * and in, turning each server error into a Lang text, and reading and setting the region.
 */
namespace LorneTor.Tests;

public class ApiTests
{
    /// <summary>
    /// Runs the call, requires it to throw ApiException and returns its message, which the
    /// assertions compare with Lang texts.
    /// </summary>
    static async Task<string> Error(Func<Task> call) => (await Assert.ThrowsAsync<ApiException>(call)).Message;

    [Fact]
    public async Task Sign_in_after_creating_an_account_returns_the_session()
    {
        await using var server = await StandIn.Start();
        var api = new Api(server.Url);
        await api.Register("player_1", "password1", default);
        var session = await api.Login("player_1", "password1", default);
        // The server draws both values from fresh random bytes on each login, so only their
        // presence is checked.
        Assert.NotEmpty(session.credential);
        Assert.NotEmpty(session.game_password);
    }

    [Fact]
    public async Task Server_errors_become_the_launchers_own_texts()
    {
        // The ban is checked only after the password matches, so banned_1 must first be registered
        // like any account.
        await using var server = await StandIn.Start("--Banned:0=banned_1");
        var api = new Api(server.Url);
        await api.Register("player_2", "password1", default);
        await api.Register("banned_1", "password1", default);

        Assert.Equal(Lang.T("e_exists"), await Error(() => api.Register("player_2", "password1", default)));
        Assert.Equal(Lang.T("e_bad_login"), await Error(() => api.Login("player_2", "wrong", default)));
        Assert.Equal(Lang.T("e_banned"), await Error(() => api.Login("banned_1", "password1", default)));
        // Five failed logins for one name reach the default FailLimit of 5 within the 60-second
        // window; on the sixth the server sees 5 >= 5 and answers 429 before comparing the
        // password.
        for (int i = 0; i < 5; i++) await Error(() => api.Login("nobody", "password1", default));
        Assert.Equal(Lang.T("e_rate"), await Error(() => api.Login("nobody", "password1", default)));
        Assert.Equal(Lang.T("e_user_len"), await Error(() => api.Register("ab", "password1", default)));
        Assert.Equal(Lang.T("e_pass_min"), await Error(() => api.Register("player_3", "short", default)));
        Assert.Equal(Lang.T("e_pass_max"), await Error(() => api.Register("player_3", new string('p', 129), default)));
        // A body that is not JSON falls back to the status code.
        Assert.Equal(Lang.T("e_server", 404), await Error(() => new Api(server.Url + "/none").Login("a", "b", default)));
        Assert.Equal(Lang.T("s_noserver"), await Error(() => new Api("http://localhost:1").Login("a", "b", default)));
    }

    [Fact]
    public async Task Region_catalog_is_read_and_the_choice_is_set()
    {
        await using var server = await StandIn.Start();
        var api = new Api(server.Url);
        var list = await api.GetRegions(default);
        // The order follows the server's configured region list, and auto names its first healthy
        // entry.
        Assert.Equal(["us", "sa"], list!.regions.Select(r => r.key));
        Assert.Equal("us", list.auto);

        Assert.True(await api.SetRegion("sa", default));
        Assert.Equal("sa", (await api.GetRegions(default))!.selected);
        // eu is not in the configured list, so the server answers 400 and SetRegion reports false.
        Assert.False(await api.SetRegion("eu", default));

        await using var disabled = await StandIn.Start("--Regions:Enabled=false");
        Assert.Null(await new Api(disabled.Url).GetRegions(default));
    }
}
