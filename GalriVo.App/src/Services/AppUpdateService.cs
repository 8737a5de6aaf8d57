/*
 * Checks a release feed for a version newer than the running entry assembly, and downloads that
 * release's installer only after its SHA-256 digest matches the published checksum. CheckAsync
 * reads the release JSON, compares its tag with CurrentVersion, and picks the installer and
 * checksum assets by file suffix into an AppUpdateInfo. DownloadVerifiedInstallerAsync takes that
 * record, streams the installer to a temporary file in the app's Updates folder, hashes it, and
 * only then moves it into place. Both methods share one HttpClient, which a caller may supply.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using GalriVo.Core;

namespace GalriVo.App.Services;

public sealed record AppUpdateInfo(
    Version Version,
    Uri ReleasePage,
    Uri? InstallerUrl,
    Uri? ChecksumUrl,
    string Notes)
{
    /// <summary>
    /// DownloadVerifiedInstallerAsync refuses any record for which this is false, so a release
    /// without both assets can be shown but not installed.
    /// </summary>
    public bool CanInstall => InstallerUrl is not null && ChecksumUrl is not null;
}

public sealed class AppUpdateService
{
    // The setting GALRIVO_UPDATE_URL replaces the latest-release address.
    private static readonly Uri LatestRelease = new(
        Environment.GetEnvironmentVariable("GALRIVO_UPDATE_URL") is { Length: > 0 } setting
            ? setting
            : "https://api.github.com/repos/example-owner/LolCoach_GitHubReady/releases/latest");
    private readonly HttpClient _client;

    public AppUpdateService(HttpClient? client = null) => _client = client ?? new HttpClient();

    public async Task<AppUpdateInfo?> CheckAsync(CancellationToken ct = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, LatestRelease);
        request.Headers.UserAgent.Add(new ProductInfoHeaderValue("GalriVo", CurrentVersion().ToString()));
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.github+json"));

        using var response = await _client.SendAsync(request, ct);
        response.EnsureSuccessStatusCode();

        using var document = JsonDocument.Parse(await response.Content.ReadAsStreamAsync(ct));
        var release = document.RootElement;
        // A tag such as "v2.1.0" becomes "2.1.0"; a null tag becomes an empty string, which fails
        // Version.TryParse below.
        var tag = release.GetProperty("tag_name").GetString()?.TrimStart('v') ?? "";
        // Null means either that the tag is not a version or that it is not newer, so callers
        // cannot tell these two cases apart.
        if (!Version.TryParse(tag, out var latest) || latest <= CurrentVersion())
        {
            return null;
        }

        var page = new Uri(release.GetProperty("html_url").GetString()!);
        Uri? installer = null, checksum = null;
        if (release.TryGetProperty("assets", out var assets))
        {
            // If several assets match the same suffix, the last one in array order wins.
            foreach (var asset in assets.EnumerateArray())
            {
                var name = asset.GetProperty("name").GetString() ?? "";
                var uri = new Uri(asset.GetProperty("browser_download_url").GetString()!);
                // A name like "Setup.exe.sha256.txt" ends in ".txt", so it falls through to the
                // checksum branch and is not taken as the installer.
                if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    installer = uri;
                }
                else if (name.EndsWith(".sha256.txt", StringComparison.OrdinalIgnoreCase))
                {
                    checksum = uri;
                }
            }
        }

        // A release without a body gets empty notes rather than null.
        return new AppUpdateInfo(latest, page, installer, checksum,
            release.TryGetProperty("body", out var body) ? body.GetString() ?? "" : "");
    }

    public async Task<string> DownloadVerifiedInstallerAsync(
        AppUpdateInfo update, IProgress<double>? progress = null, CancellationToken ct = default)
    {
        if (!update.CanInstall)
        {
            throw new InvalidOperationException("The release does not contain both an installer and a SHA-256 checksum.");
        }

        var updates = AppPaths.In("Updates");
        Directory.CreateDirectory(updates);
        // The version is part of the file name, so each release gets its own installer file; a
        // repeat download of the same version overwrites it at the Move below.
        var destination = Path.Combine(updates, $"GalriVo_Setup_{update.Version}.exe");
        var temporary = destination + ".download";
        try
        {
            // The checksum is fetched and validated before the installer, so a bad checksum fails
            // without downloading the large file.
            var checksumText = await _client.GetStringAsync(update.ChecksumUrl, ct);
            // A null separator splits on whitespace, so "hash  name.exe" yields just the hash; 64
            // characters is the hex length of a 32-byte digest.
            var expected = checksumText.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (expected is null || expected.Length != 64)
            {
                throw new InvalidDataException("The release checksum is invalid.");
            }

            // ResponseHeadersRead returns once the headers arrive, letting the body be streamed to
            // disk instead of buffered in memory.
            using var response = await _client.GetAsync(
                update.InstallerUrl!, HttpCompletionOption.ResponseHeadersRead, ct);
            response.EnsureSuccessStatusCode();
            var total = response.Content.Headers.ContentLength;
            await using (var input = await response.Content.ReadAsStreamAsync(ct))
            await using (var output = File.Create(temporary))
            {
                var buffer = new byte[81920];
                long readTotal = 0;
                int read;
                while ((read = await input.ReadAsync(buffer, ct)) > 0)
                {
                    await output.WriteAsync(buffer.AsMemory(0, read), ct);
                    readTotal += read;
                    // Without a positive Content-Length no progress is reported; otherwise the
                    // fraction runs from 0 to 1, e.g. 40960 of 81920 bytes reports 0.5.
                    if (total > 0)
                    {
                        progress?.Report((double)readTotal / total.Value);
                    }
                }
            }

            string actual;
            // The file is reopened only after the output stream has been disposed, so every
            // written byte is included in the hash.
            await using (var verified = File.OpenRead(temporary))
            {
                var hash = await SHA256.HashDataAsync(verified, ct);
                actual = Convert.ToHexString(hash);
            }

            // Convert.ToHexString yields uppercase, so a lowercase checksum file still matches; a
            // 64-character token that is not hex can never match.
            if (!actual.Equals(expected, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("The downloaded installer failed SHA-256 verification.");
            }

            File.Move(temporary, destination, true);
            return destination;
        }
        finally
        {
            // After success the temporary file has already been moved away; after a hash mismatch,
            // a failed request or cancellation, the partial download is removed here.
            if (File.Exists(temporary))
            {
                File.Delete(temporary);
            }
        }
    }

    /// <summary>
    /// Without an entry assembly version this returns 0.0, so any parseable release tag counts as
    /// newer.
    /// </summary>
    public static Version CurrentVersion() =>
        Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
}
