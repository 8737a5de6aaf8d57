using System.Text.Json;
using GalriVo.Core;
using GalriVo.Core.Draft;

namespace GalriVo.Data;

/// <summary>A source of per-patch champion statistics (win, pick and ban rates, tiers).</summary>
public interface IPatchMetaProvider
{
    /// <summary>The statistics for a "major.minor" patch key, or null when the source has none.</summary>
    Task<PatchMetaSnapshot?> FetchAsync(string patchKey, CancellationToken ct);
}

/// <summary>The provider the program wires: it has no statistics, so drafts report them missing.</summary>
public sealed class DisabledPatchMetaProvider : IPatchMetaProvider
{
    public Task<PatchMetaSnapshot?> FetchAsync(string patchKey, CancellationToken ct) =>
        Task.FromResult<PatchMetaSnapshot?>(null);
}

/// <summary>
/// Keeps the provider's snapshot per patch in patch_meta/&lt;patch&gt;.json, so a draft starts
/// from the cached statistics while a refresh runs in the background.
/// </summary>
public sealed class PatchMetaService(IPatchMetaProvider provider)
{
    /// <summary>The cached snapshot for the patch, or null when none was stored.</summary>
    public async Task<PatchMetaSnapshot?> LoadAsync(string patchKey, CancellationToken ct = default)
    {
        var path = CachePath(patchKey);
        if (path is null || !File.Exists(path))
        {
            return null;
        }

        try
        {
            await using var stream = File.OpenRead(path);
            return await JsonSerializer.DeserializeAsync<PatchMetaSnapshot>(stream, JsonListFile.Options, ct);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the cached snapshot while it is younger than maxAge (default 12 hours); otherwise
    /// asks the provider, stores what it gives and returns it. Without new statistics the cached
    /// snapshot, if any, is returned.
    /// </summary>
    public async Task<PatchMetaSnapshot?> EnsureFreshAsync(
        string patchKey,
        TimeSpan? maxAge = null,
        CancellationToken ct = default)
    {
        var cached = await LoadAsync(patchKey, ct);
        if (cached is not null && DateTimeOffset.UtcNow - cached.UpdatedAt < (maxAge ?? TimeSpan.FromHours(12)))
        {
            return cached;
        }

        var path = CachePath(patchKey);
        var fresh = path is null ? null : await provider.FetchAsync(PatchMetaSnapshot.PatchKey(patchKey), ct);
        if (fresh is null)
        {
            return cached;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllTextAsync(path!, JsonSerializer.Serialize(fresh, JsonListFile.Options), ct);
        return fresh;
    }

    private static string? CachePath(string patchKey)
    {
        var key = PatchMetaSnapshot.PatchKey(patchKey);
        return key.Length == 0 ? null : AppPaths.In("patch_meta", key + ".json");
    }
}
