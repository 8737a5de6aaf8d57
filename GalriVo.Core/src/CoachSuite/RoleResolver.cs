/*
 * Picks the local player's lane and returns it with a confidence, a source tag and reasons.
 * ResolveChampSelect tries these in order: the client-assigned position, the only role no teammate
 * holds, the last role if it is still free, and a greedy guess from champion pools. ResolveLive
 * tries the published position, then support quest items, then the last role.
 */
namespace GalriVo.Core.CoachSuite;

public sealed class RoleResolver
{
    private static readonly HashSet<string> Expected = new()
    {
        "TOP", "JUNGLE", "MID", "ADC", "SUPPORT"
    };

    /// <summary>
    /// Lowercase fragments that ResolveLive looks for as substrings of the joined, lowercased item
    /// names, so an item name only has to contain one of them.
    /// </summary>
    private static readonly string[] SupportItems =
    {
        "world atlas", "runic compass", "bounty of worlds", "celestial opposition",
        "dream maker", "bloodsong", "solstice sleigh", "zaz'zak"
    };

    public RoleResolution ResolveChampSelect(
        IEnumerable<(int CellId, string Position)> allies,
        int? localCellId,
        string? lastRole = null,
        IReadOnlyDictionary<int, string>? championNamesByCell = null)
    {
        var occupied = new HashSet<string>();
        string localRole = "UNKNOWN";
        bool duplicateAssigned = false;

        // The local cell's position is kept whatever it normalizes to. Teammates count toward
        // occupied roles only when their role is one of the five, and a second teammate on the
        // same role flags a duplicate.
        foreach (var ally in allies)
        {
            string role = RoleInference.NormalizeRole(ally.Position);
            if (ally.CellId == localCellId)
            {
                localRole = role;
                continue;
            }

            if (!Expected.Contains(role))
            {
                continue;
            }

            if (!occupied.Add(role))
            {
                duplicateAssigned = true;
            }
        }

        if (Expected.Contains(localRole))
        {
            return new RoleResolution(
                localRole,
                1.0,
                "client-assigned-position",
                ["Rol publicat direct de League Client."]);
        }

        // Roles that no teammate holds; for example, teammates on TOP, JUNGLE, MID and ADC leave
        // only SUPPORT, which is returned at 0.78.
        var missing = Expected.Except(occupied).ToList();
        if (missing.Count == 1)
        {
            return new RoleResolution(missing[0], 0.78, "single-missing-role", ["Singurul rol neocupat din echipă."]);
        }

        string previous = RoleInference.NormalizeRole(lastRole);
        // The last role is reused only while no teammate currently holds it.
        if (Expected.Contains(previous) && missing.Contains(previous))
        {
            return new RoleResolution(previous, 0.58, "stable-history", ["Poziția anterioară este încă plauzibilă."]);
        }

        // A duplicate means the teammates' positions can't rule roles out, so all five roles stay
        // allowed.
        var roleCandidates = duplicateAssigned ? Expected.ToList() : missing;
        var inferredFromPools = InferFromChampionPools(championNamesByCell, localCellId, roleCandidates);
        if (inferredFromPools is { } pool)
        {
            return new RoleResolution(pool.Role, pool.Confidence, "champion-pool-assignment", [pool.Reason]);
        }

        return new RoleResolution("UNKNOWN", 0.0, "insufficient-data", ["League Client nu a publicat încă o poziție sigură."]);
    }

    /// <summary>
    /// Returns null when the local cell has no champion, its champion is in no pool, it gets no
    /// role in the assignment, or it gets a role outside allowedRoles.
    /// </summary>
    private static (string Role, double Confidence, string Reason)? InferFromChampionPools(
        IReadOnlyDictionary<int, string>? championNamesByCell,
        int? localCellId,
        IReadOnlyList<string> allowedRoles)
    {
        if (championNamesByCell == null || localCellId == null)
        {
            return null;
        }

        if (!championNamesByCell.TryGetValue(localCellId.Value, out var localChampion) || string.IsNullOrWhiteSpace(localChampion))
        {
            return null;
        }

        var championRoleMatches = new Dictionary<int, List<string>>();
        foreach (var (cellId, champion) in championNamesByCell)
        {
            if (string.IsNullOrWhiteSpace(champion))
            {
                continue;
            }

            var matches = Expected
                .Where(role => ChampionPools.ByRole.TryGetValue(role, out var names) &&
                               names.Contains(champion, StringComparer.OrdinalIgnoreCase))
                .ToList();
            if (matches.Count > 0)
            {
                championRoleMatches[cellId] = matches;
            }
        }

        if (!championRoleMatches.ContainsKey(localCellId.Value))
        {
            return null;
        }

        var taken = new HashSet<string>();
        var cellAssignments = new Dictionary<int, string>();
        // Cells with the fewest matching roles go first, with ties broken by cell id, and each
        // takes its first role not yet taken; a champion fitting only MID claims MID before a
        // MID/TOP champion, which then gets TOP. A cell whose roles are all taken stays
        // unassigned.
        foreach (var entry in championRoleMatches.OrderBy(entry => entry.Value.Count).ThenBy(entry => entry.Key))
        {
            var role = entry.Value.FirstOrDefault(role => !taken.Contains(role));
            if (role is null)
            {
                continue;
            }

            taken.Add(role);
            cellAssignments[entry.Key] = role;
        }

        if (!cellAssignments.TryGetValue(localCellId.Value, out var inferredRole))
        {
            return null;
        }

        // An empty list allows any role, which happens when teammates cover all five roles without
        // a duplicate.
        if (allowedRoles.Count > 0 && !allowedRoles.Contains(inferredRole))
        {
            return null;
        }

        // Confidence grows with the number of assigned cells, including the local one; for
        // example, 3 assigned cells give 0.5.
        var confidence = cellAssignments.Count switch
        {
            >= 5 => 0.72,
            4 => 0.6,
            3 => 0.5,
            2 => 0.42,
            _ => 0.32
        };

        var reason = cellAssignments.Count > 1
            ? $"Rol dedus din campionii aleși ({cellAssignments.Count - 1} coechipieri au restrâns variantele); clientul nu a publicat poziții."
            : "Rol dedus doar din campionul tău; clientul nu a publicat poziții.";

        return (inferredRole, confidence, reason);
    }

    public RoleResolution ResolveLive(
        string position,
        IEnumerable<string>? itemNames = null,
        string? lastRole = null)
    {
        string normalized = RoleInference.NormalizeRole(position);
        if (Expected.Contains(normalized))
        {
            return new RoleResolution(normalized, 0.98, "live-client-position", ["Poziție publicată de Live Client API."]);
        }

        // Null items count as none; an item named "World Atlas" lowercases to contain "world
        // atlas" and yields SUPPORT at 0.92.
        string joinedItems = string.Join(" | ", itemNames ?? Array.Empty<string>()).ToLowerInvariant();
        if (SupportItems.Any(joinedItems.Contains))
        {
            return new RoleResolution("SUPPORT", 0.92, "support-quest-item", ["Itemul de quest confirmă rolul Support."]);
        }

        string previous = RoleInference.NormalizeRole(lastRole);
        if (!Expected.Contains(previous))
        {
            return new RoleResolution("UNKNOWN", 0.0, "insufficient-data");
        }

        return new RoleResolution(previous, 0.55, "stable-history", ["Fallback la ultima poziție stabilă."]);
    }
}
