using System.Collections.Concurrent;
using System.Text.Json;

namespace GalriVo.Data;

/// <summary>
/// A JSON array of records in one file under AppPaths. Every call reads the disk, so records
/// written by another running instance are seen; writes go through a temp file so a crash
/// mid-write leaves the previous file whole.
/// </summary>
internal static class JsonListFile
{
    internal static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Locks = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>A missing or unreadable (corrupt) file gives an empty list.</summary>
    public static async Task<List<T>> ReadAsync<T>(string path, CancellationToken ct)
    {
        if (!File.Exists(path))
        {
            return [];
        }

        try
        {
            await using var stream = File.OpenRead(path);
            return await JsonSerializer.DeserializeAsync<List<T>>(stream, Options, ct) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>Reads the list, lets change edit it and writes it back, one caller per file at a time.</summary>
    public static async Task UpdateAsync<T>(string path, Func<List<T>, List<T>> change, CancellationToken ct)
    {
        var gate = Locks.GetOrAdd(Path.GetFullPath(path), _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync(ct);
        try
        {
            var values = change(await ReadAsync<T>(path, ct));
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var temp = path + ".tmp";
            await File.WriteAllTextAsync(temp, JsonSerializer.Serialize(values, Options), ct);
            File.Move(temp, path, overwrite: true);
        }
        finally
        {
            gate.Release();
        }
    }
}
