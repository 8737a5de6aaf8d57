// Stand-in for the game client's local APIs, on loopback only; not a game client. It answers the
// LCU paths (https with a self-signed certificate made at start, Basic auth riot:<password>, a free
// port written with the password into the lockfile) and the Live Client Data API (https on
// 127.0.0.1:2999, no auth) from a scenario JSON file mapping request paths (no query) to bodies,
// and 404 where the file holds nothing, as the client does. The file is read on every request, so
// it can be edited while the stand-in runs. A body {"$text": "..."} is sent as that raw text.
// Run: dotnet run --project stubs/GameClient -- [scenario.json] <lockfile> (relative paths are taken
// from stubs/GameClient; the lockfile defaults to GALRIVO_LEAGUE_LOCKFILE)
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace GalriVo.Stubs;

public sealed class GameClientStub : IAsyncDisposable
{
    public const int LiveClientPort = 2999;

    private readonly WebApplication _app;
    private readonly string _lockfilePath;

    private GameClientStub(WebApplication app, string lockfilePath, int port)
    {
        _app = app;
        _lockfilePath = lockfilePath;
        Port = port;
    }

    /// <summary>The LCU port, as written into the lockfile.</summary>
    public int Port { get; }

    public static async Task<int> Main(string[] args)
    {
        // dotnet run starts in this folder, so relative paths are taken from stubs/GameClient.
        var scenario = args.Length > 0 ? args[0] : "scenario.json";
        var lockfile = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GALRIVO_LEAGUE_LOCKFILE");
        if (string.IsNullOrEmpty(lockfile))
        {
            Console.Error.WriteLine("usage: GameClient [scenario.json] <lockfile>, or set GALRIVO_LEAGUE_LOCKFILE");
            return 2;
        }

        await using var stub = await StartAsync(scenario, lockfile);
        Console.WriteLine($"LCU on https://127.0.0.1:{stub.Port} (lockfile {Path.GetFullPath(lockfile)}), " +
                          $"Live Client Data on https://127.0.0.1:{LiveClientPort}");
        await stub._app.WaitForShutdownAsync();
        return 0;
    }

    /// <summary>Starts the stand-in in-process and writes the lockfile; disposing stops it and deletes the lockfile.</summary>
    public static async Task<GameClientStub> StartAsync(string scenarioPath, string lockfilePath)
    {
        var scenario = Path.GetFullPath(scenarioPath);
        var password = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        var expectedAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("riot:" + password));
        var certificate = CreateCertificate();

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(certificate));
            kestrel.Listen(IPAddress.Loopback, LiveClientPort, listen => listen.UseHttps(certificate));
        });
        var app = builder.Build();
        app.Run(async context =>
        {
            var live = context.Connection.LocalPort == LiveClientPort;
            var path = context.Request.Path.Value ?? "/";
            if (!live && context.Request.Headers.Authorization != expectedAuth)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            using var document = JsonDocument.Parse(await File.ReadAllTextAsync(scenario));
            // Each port serves only its own API's paths.
            if (live != path.StartsWith("/liveclientdata/", StringComparison.Ordinal) ||
                !document.RootElement.TryGetProperty(path, out var body))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }

            if (body.ValueKind == JsonValueKind.Object && body.TryGetProperty("$text", out var text))
            {
                context.Response.ContentType = "text/plain";
                await context.Response.WriteAsync(text.GetString() ?? "");
                return;
            }

            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(body.GetRawText());
        });
        await app.StartAsync();

        var port = app.Urls.Select(url => new Uri(url).Port).First(value => value != LiveClientPort);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(lockfilePath))!);
        await File.WriteAllTextAsync(lockfilePath, $"LeagueClient:{Environment.ProcessId}:{port}:{password}:https");
        return new GameClientStub(app, lockfilePath, port);
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        // Exported and loaded again so the private key is usable by the TLS stack on every platform.
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    public async ValueTask DisposeAsync()
    {
        // The client removes its lockfile when it exits.
        File.Delete(_lockfilePath);
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
