using Microsoft.AspNetCore.Builder;

namespace LorneTor.Tests;

/// <summary>The stand-in game server (stubs/GameServer), started in the test on a free loopback port.</summary>
sealed class StandIn : IAsyncDisposable
{
    readonly WebApplication app;
    public string Url { get; }

    StandIn(WebApplication app)
    {
        this.app = app;
        Url = app.Urls.Single();
    }

    public static async Task<StandIn> Start(params string[] settings)
    {
        var app = GameServer.Create(["--urls", "http://127.0.0.1:0", .. settings]);
        await app.StartAsync();
        return new StandIn(app);
    }

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }
}
