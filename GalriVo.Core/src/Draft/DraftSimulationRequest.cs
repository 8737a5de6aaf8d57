/*
 * Names a role, allied and enemy champions, and a result limit.
 */
namespace GalriVo.Core.Draft;

public sealed record DraftSimulationRequest(
    string Role,
    IReadOnlyList<string> Allies,
    IReadOnlyList<string> Enemies,
    int Limit = 5);
