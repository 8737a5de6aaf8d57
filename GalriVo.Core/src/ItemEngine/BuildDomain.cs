/*
 * Defines the immutable records that the item engine reads from JSON, along with the exception
 * raised when a catalog load fails. Most members bind to camelCase JSON keys through
 * JsonPropertyName attributes, so renaming a C# property keeps the wire format, while editing an
 * attribute string changes it. Records compare by value, but members that are lists, sets or
 * dictionaries compare by reference, so two records with equal contents in separate collections
 * are not equal.
 */
using System.Text.Json.Serialization;

namespace GalriVo.Core.ItemEngine;

/// <summary>
/// Thrown by ItemCatalog.FromDataDragon; it is a plain exception that carries only a message.
/// </summary>
public sealed class ItemCatalogException(string message) : Exception(message);

/// <summary>
/// Values stays a list in JSON order; nothing here checks its length against the text that TextKey
/// names.
/// </summary>
public sealed record ItemEffect(
    [property: JsonPropertyName("textKey")] string TextKey,
    [property: JsonPropertyName("values")] IReadOnlyList<double> Values);

/// <summary>
/// The three amounts are stored exactly as read; no relation between Total, Base and Combine is
/// computed or checked here.
/// </summary>
public sealed record ItemCost(
    [property: JsonPropertyName("total")] int Total,
    [property: JsonPropertyName("base")] int Base,
    [property: JsonPropertyName("combine")] int Combine);

/// <summary>
/// Each of the four tiers appears twice, once as ItemRole and once as ItemClass; nothing here stops
/// one value from sitting in more than one tier.
/// </summary>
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

/// <summary>
/// Versions are held as doubles, so "14.10" and "14.1" read as the same number, and ordering is
/// numeric.
/// </summary>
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

