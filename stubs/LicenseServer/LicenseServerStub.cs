// Stand-in for the Lemon Squeezy License API (licence server). It knows no key: every activate,
// validate and deactivate is refused the way the real server answers an unknown key (404 with the
// operation's flag false and error "license_key not found."). It binds 127.0.0.1 only.
// Point the program at it with "lemon_squeezy": { "api_base_url": "http://127.0.0.1:<port>/" } in
// data/licensing/config.json. Run: dotnet run --project stubs/LicenseServer -- <port>
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace GalriVo.Stubs;

public static class LicenseServerStub
{
    public static async Task Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 5081;
        var app = await StartAsync(port);
        Console.WriteLine($"Licence server stand-in (refuses every key) on {app.Urls.First()}");
        await app.WaitForShutdownAsync();
    }

    /// <summary>Starts the server in-process; port 0 takes a free port (read it from Urls).</summary>
    public static async Task<WebApplication> StartAsync(int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        app.MapPost("/v1/licenses/activate", () => Refuse("activated"));
        app.MapPost("/v1/licenses/validate", () => Refuse("valid"));
        app.MapPost("/v1/licenses/deactivate", () => Refuse("deactivated"));
        await app.StartAsync();
        return app;
    }

    private static IResult Refuse(string flag) => Results.Text(
        $$"""{"{{flag}}":false,"error":"license_key not found.","license_key":null,"instance":null,"meta":null}""",
        "application/json",
        statusCode: StatusCodes.Status404NotFound);
}
