using System.Text.Json;
using GalriVo.Core;

namespace GalriVo.Licensing;

/// <summary>Keeps the activated LicenseRecord as JSON in the per-user data folder.</summary>
public sealed class LicenseStore
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public string Path { get; }

    public LicenseStore(string? path = null)
    {
        Path = path ?? AppPaths.In("licensing", "license.json");
    }

    /// <summary>The stored record, or null when it is missing, unreadable or malformed. Never throws.</summary>
    public LicenseRecord? Load()
    {
        try
        {
            return File.Exists(Path) ? JsonSerializer.Deserialize<LicenseRecord>(File.ReadAllText(Path), JsonOptions) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    /// <summary>Writes the record; null clears it.</summary>
    public void Save(LicenseRecord? record)
    {
        if (record is null)
        {
            Clear();
            return;
        }

        JsonFile.Write(Path, JsonSerializer.Serialize(record, JsonOptions));
    }

    public void Clear()
    {
        if (File.Exists(Path)) File.Delete(Path);
    }
}

internal static class JsonFile
{
    /// <summary>The temp-then-move write keeps a half-written file from replacing a good one.</summary>
    public static void Write(string path, string json)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path))!);
        var temp = $"{path}.tmp";
        File.WriteAllText(temp, json);
        File.Move(temp, path, overwrite: true);
    }
}
