/*
 * Immutable records describe items and per-champion build plans; plans refer to items by name
 * strings, not by item records.
 */
namespace GalriVo.Core.ClassicItems;

/// <summary>
/// Boots is false unless a caller sets it.
/// </summary>
public sealed record ClassicItemDefinition(
    string Name,
    IReadOnlyList<string> Aliases,
    IReadOnlySet<ClassicItemClass> Classes,
    IReadOnlySet<ClassicItemRole> Roles,
    ClassicItemStage Stage,
    bool Boots = false,
    string Note = "");

public sealed record ClassicBuildPlan(
    string PlanId,
    string ChampionName,
    IReadOnlySet<string> Positions,
    ClassicArchetype Archetype,
    IReadOnlyList<string> CoreItems,
    IReadOnlyList<string> SituationalItems,
    string Note = "");
