using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalriVo.Core.ItemEngine;

public enum ItemClass { Offensive, Defensive, Tank, Enchanter, BootsBase, Other }
public enum ItemRole { ADC, AP, Fighter, Tank, Enchanter, Utility, Consumable, Offensive, Defensive, Boots, LooseComponent, AntiHeal, AntiCrit, AntiAttackSpeed, AntiBurst, AntiCC, MagicResist, Armor, Tenacity }
public enum BuildStage { Early, Mid, Late }
public enum ProblemType { PhysicalDamage, MagicDamage, Healing, CriticalStrike, AttackSpeed, Frontline, Burst, CrowdControl }
public enum BuildFamily { Crit, OnHit, Lethality, LethalityCrit, AdCaster, ApBurst, ApDps, Bruiser, Tank, Enchanter, TankSupport, Hybrid, Defensive, Boots, Generic }
public enum ChampionArchetype { Marksman, AdCaster, AdAssassin, AdBruiser, ApMage, ApAssassin, ApBruiser, Tank, Enchanter, TankSupport, Hybrid }

/// <summary>
/// Thrown nowhere in the code shown here; it is a plain exception that carries only a message.
/// </summary>
public sealed class ItemCatalogException(string message) : Exception(message);

public sealed record ItemEffect(
    [property: JsonPropertyName("textKey")] string TextKey,
    [property: JsonPropertyName("values")] IReadOnlyList<double> Values);

public sealed record ItemCost(
    [property: JsonPropertyName("total")] int Total,
    [property: JsonPropertyName("base")] int Base,
    [property: JsonPropertyName("combine")] int Combine);

/// <summary>
/// Each JSON field binds through its JsonPropertyName, so renaming a C# property does not change
/// the wire name.
/// </summary>
public sealed record ItemRecord(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("price")] int Price,
    [property: JsonPropertyName("from")] IReadOnlyList<string> From,
    [property: JsonPropertyName("into")] IReadOnlyList<string> Into,
    [property: JsonPropertyName("classes")] IReadOnlySet<ItemClass> Classes,
    [property: JsonPropertyName("roles")] IReadOnlySet<ItemRole> Roles,
    [property: JsonPropertyName("slotOrder")] int SlotOrder,
    [property: JsonPropertyName("cost")] ItemCost Cost,
    [property: JsonPropertyName("tags")] IReadOnlySet<string> Tags,
    [property: JsonPropertyName("effects")] IReadOnlyList<ItemEffect> Effects)
{
    [JsonIgnore] public bool IsOffensive => Classes.Contains(ItemClass.Offensive);
    /// <summary>
    /// Tank-class items also count as defensive, so an item tagged both Offensive and Tank reports
    /// true for both IsOffensive and IsDefensive.
    /// </summary>
    [JsonIgnore] public bool IsDefensive => Classes.Contains(ItemClass.Defensive) || Classes.Contains(ItemClass.Tank);
}

public sealed record RoleProfile(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("names")] IReadOnlyDictionary<string, string> Names,
    [property: JsonPropertyName("aliases")] IReadOnlySet<string> Aliases,
    [property: JsonPropertyName("riotId")] int RiotId,
    [property: JsonPropertyName("group")] string Group,
    [property: JsonPropertyName("core")] IReadOnlySet<ItemRole> Core,
    [property: JsonPropertyName("adjacent")] IReadOnlySet<ItemRole> Adjacent,
    [property: JsonPropertyName("support")] IReadOnlySet<ItemRole> Support,
    [property: JsonPropertyName("penalized")] IReadOnlySet<ItemRole> Penalized,
    [property: JsonPropertyName("coreClasses")] IReadOnlySet<ItemClass> CoreClasses,
    [property: JsonPropertyName("adjacentClasses")] IReadOnlySet<ItemClass> AdjacentClasses,
    [property: JsonPropertyName("supportClasses")] IReadOnlySet<ItemClass> SupportClasses,
    [property: JsonPropertyName("penalizedClasses")] IReadOnlySet<ItemClass> PenalizedClasses,
    [property: JsonPropertyName("tags")] IReadOnlySet<string> Tags);

public sealed record GcpVersions(
    [property: JsonPropertyName("current")] double Current,
    [property: JsonPropertyName("minimumSupported")] double MinimumSupported,
    [property: JsonPropertyName("recent")] IReadOnlyList<double> Recent);

/// <summary>
/// Has no JSON attributes, so if it is deserialized, names bind under the serializer's default
/// policy.
/// </summary>
public sealed record VersionLine(double Current, IReadOnlyList<double> Lines);

/// <summary>
/// Version has no JsonPropertyName, unlike the other members, so it binds by its C# name under
/// whatever naming options the serializer uses.
/// </summary>
public sealed record TransitionManifest(
    double Version,
    [property: JsonPropertyName("createdAtUtc")] DateTimeOffset CreatedAtUtc,
    [property: JsonPropertyName("previousVersion")] double PreviousVersion,
    [property: JsonPropertyName("currentVersion")] double CurrentVersion,
    [property: JsonPropertyName("nextVersion")] double? NextVersion,
    [property: JsonPropertyName("validFromUtc")] DateTimeOffset ValidFromUtc,
    [property: JsonPropertyName("riotReferenceWindow")] string RiotReferenceWindow,
    [property: JsonPropertyName("riotReferenceTime")] DateTimeOffset RiotReferenceTime,
    [property: JsonPropertyName("timezoneUsedByListener")] string TimezoneUsedByListener,
    [property: JsonPropertyName("hashesShaSum")] IReadOnlyDictionary<string, string> HashesShaSum);

/// <summary>
/// Forbidden is stored as its own set and is not derived from Preferred, so editing one does not
/// update the other.
/// </summary>
public sealed record ChampionBuildIdentity(
    [property: JsonPropertyName("canonical")] BuildFamily Canonical,
    [property: JsonPropertyName("preferred")] IReadOnlySet<BuildFamily> Preferred,
    [property: JsonPropertyName("forbidden")] IReadOnlySet<BuildFamily> Forbidden,
    [property: JsonPropertyName("anchorItems")] IReadOnlyList<string> AnchorItems);

/// <summary>
/// EmergencyRuleEvaluator compares these values against fixed cutoffs between 0.56 and 0.82, so
/// they are expected on the same scale as those cutoffs.
/// </summary>
public sealed record ThreatAnalysis(
    double PhysicalShare,
    double MagicShare,
    double TrueShare,
    double HealingThreat,
    double AoeScore,
    double FrontlineScore,
    double SiegeScore,
    double BurstThreat,
    double CrowdControlThreat,
    double AttackSpeedThreat,
    double CriticalStrikeThreat,
    double SkillshotIntensity,
    double AutoAttackReliance);
