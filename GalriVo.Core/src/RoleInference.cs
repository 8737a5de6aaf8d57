namespace GalriVo.Core;

/// <summary>Normalize Live Client positions to GalriVo roles.</summary>
public static class RoleInference
{
    /// <summary>
    /// Keys are lowercase because the input is lowered first. A blank position maps to UNKNOWN.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> RoleNames = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["top"] = "TOP",
        ["jungle"] = "JUNGLE",
        ["middle"] = "MID",
        ["mid"] = "MID",
        ["bottom"] = "ADC",
        ["adc"] = "ADC",
        ["utility"] = "SUPPORT",
        ["support"] = "SUPPORT",
        [""] = "UNKNOWN"
    };

    private static readonly HashSet<string> ExpectedRoles = new(StringComparer.Ordinal)
    {
        "TOP", "JUNGLE", "MID", "ADC", "SUPPORT"
    };

    public static string NormalizeRole(string? value)
    {
        var normalized = (value ?? "").Trim().ToLowerInvariant();
        // Unmapped text passes through uppercased, e.g. " abc " becomes "ABC", which is not an
        // expected role.
        return RoleNames.TryGetValue(normalized, out var role)
            ? role
            : normalized.Length == 0 ? "UNKNOWN" : normalized.ToUpperInvariant();
    }

    /// <summary>
    /// The client can omit <c>selectedPosition</c> in its team list. If every other role is
    /// clear, the only missing entry is ours. When several are missing the input is ambiguous.
    /// </summary>
    public static string InferLocalRole(
        IReadOnlyList<(int CellId, string? RawRole)> allies,
        int? localCellId)
    {
        var occupied = new HashSet<string>(StringComparer.Ordinal);
        var localRole = "UNKNOWN";
        foreach (var (cellId, raw) in allies)
        {
            var role = NormalizeRole(raw);
            // Our own cell never counts as occupied, even when its role is known.
            if (localCellId.HasValue && cellId == localCellId.Value)
                localRole = role;
            else if (ExpectedRoles.Contains(role))
                occupied.Add(role);
        }
        if (ExpectedRoles.Contains(localRole)) return localRole;
        var missing = ExpectedRoles.Except(occupied).ToList();
        // E.g. allies hold TOP, JUNGLE, MID and ADC and ours is blank: SUPPORT. A repeated role
        // counts once.
        return missing.Count == 1 ? missing[0] : "UNKNOWN";
    }
}
