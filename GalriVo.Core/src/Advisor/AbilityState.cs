/*
 * Holds one ability's key, display name and current level.
 */
namespace GalriVo.Core.Advisor;

public sealed record AbilityState(string Key, string Name, int Level);
