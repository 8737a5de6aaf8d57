using System.Text.Json;
using System.Text.Json.Serialization;
using GalriVo.Core;

namespace GalriVo.Licensing;

/// <summary>Games played in the current trial window and when that window resets.</summary>
public sealed record TrialUsage(
    [property: JsonPropertyName("games_played")] int GamesPlayed,
    [property: JsonPropertyName("window_resets_at")] DateTimeOffset WindowResetsAt);

/// <summary>Keeps the trial counters as JSON in the per-user data folder.</summary>
public sealed class TrialUsageStore
{
    public string Path { get; }

    public TrialUsageStore(string? path = null)
    {
        Path = path ?? AppPaths.In("licensing", "trial.json");
    }

    /// <summary>The stored usage, or (0, default) when it is missing, unreadable or malformed.</summary>
    public TrialUsage Load()
    {
        try
        {
            if (File.Exists(Path) && JsonSerializer.Deserialize<TrialUsage>(File.ReadAllText(Path)) is { } usage)
            {
                return usage;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
        }

        return new TrialUsage(0, default);
    }

    /// <summary>Throws only IOException or UnauthorizedAccessException, which the caller catches.</summary>
    public void Save(TrialUsage usage) => JsonFile.Write(Path, JsonSerializer.Serialize(usage));
}
