// Stand-in for outside web servers that only hand out files: Data Dragon (versions, champion,
// item and rune JSON), the patch-notes site and the app's latest release. It serves a folder of
// files on loopback only.
// Run: dotnet run --project stubs/StaticSite -- <folder> <port>
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;

namespace GalriVo.Stubs;

public static class StaticSiteStub
{
    public static async Task Main(string[] args)
    {
        var root = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "datadragon");
        var port = args.Length > 1 ? int.Parse(args[1]) : 5080;
        var app = await StartAsync(root, port);
        Console.WriteLine($"Serving {Path.GetFullPath(root)} on {app.Urls.First()}");
        await app.WaitForShutdownAsync();
    }

    /// <summary>Starts the server in-process; port 0 takes a free port (read it from Urls).</summary>
    public static async Task<WebApplication> StartAsync(string root, int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        var files = new PhysicalFileProvider(Path.GetFullPath(root));
        app.UseDefaultFiles(new DefaultFilesOptions { FileProvider = files });
        var types = new FileExtensionContentTypeProvider();
        types.Mappings[".json"] = "application/json";
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = files,
            ContentTypeProvider = types,
            ServeUnknownFileTypes = true,
        });
        await app.StartAsync();
        return app;
    }
}
