/*
 * Immutable champion record holding identity, text, image and version fields plus integer stats,
 * with helpers for the first two tags.
 */
namespace GalriVo.Core.Models;

public sealed record RiotChampion(
    int ChampionId,
    string InternalName,
    string Name,
    string Title,
    string Description,
    string Partype,
    IReadOnlyList<string> Tags,
    int Attack,
    int Defense,
    int Magic,
    int Difficulty,
    string ImageFilename,
    string DataDragonVersion)
{
    /// <summary>
    /// Empty Tags yields "Unknown"; a single tag leaves SecondaryTag null.
    /// </summary>
    public string PrimaryTag => Tags.Count > 0 ? Tags[0] : "Unknown";
    public string? SecondaryTag => Tags.Count > 1 ? Tags[1] : null;
}
