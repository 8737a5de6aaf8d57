/*
 * Downloads remote icon images once into a local folder and hands back their file path, reusing
 * the file on later calls. The part of the URL after "/cdn/", or just its file name, becomes the
 * path under the cache root. An empty URL, a path outside the root, or a download or write failure
 * yields an empty string instead of an exception.
 */
using GalriVo.Core;
namespace GalriVo.App.Services;
public sealed class IconCache
{
    readonly string _root;
    readonly HttpClient _http = new();
    public IconCache(string? root = null) => _root = root ?? AppPaths.In("icons");

    public async Task<string> GetLocalPathAsync(string remoteUrl, CancellationToken ct = default)
    {
        if (remoteUrl.Length == 0) return "";
        var localPath = ResolveLocalPath(remoteUrl);
        // A path that leaves the cache folder (".." segments or a rooted remainder) gets no icon.
        if (!localPath.StartsWith(Path.GetFullPath(_root) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) return "";
        if (File.Exists(localPath)) return localPath;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);
            var bytes = await _http.GetByteArrayAsync(remoteUrl, ct);
            // Writing to a .tmp file and then moving it into place means a half-written download
            // never satisfies the File.Exists check above.
            var temporary = localPath + ".tmp";
            await File.WriteAllBytesAsync(temporary, bytes, ct);
            File.Move(temporary, localPath, true);
            return localPath;
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException)
        {
            return "";
        }
    }

    private string ResolveLocalPath(string remoteUrl)
    {
        const string marker = "/cdn/";
        var markerIndex = remoteUrl.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
        string relative = markerIndex >= 0
            ? remoteUrl[(markerIndex + marker.Length)..]
            : Path.GetFileName(remoteUrl);
        relative = relative.Replace('/', Path.DirectorySeparatorChar);
        return Path.GetFullPath(Path.Combine(_root, relative));
    }
}
