namespace GalriVo.Core.Coaching;

/// <summary>
/// Curated per-role coaching templates. By default all champions in a class get these; only the
/// champions whose playstyle diverges meaningfully get their own <see cref="ChampionMatchupRule"/>.
/// <list type="bullet">
/// <item><description><see cref="Danger"/> — what to respect/watch in the matchup.</description></item>
/// <item><description><see cref="Opportunity"/> — how to capitalize.</description></item>
/// <item><description><see cref="Playstyle"/> — how to play in that matchup.</description></item>
/// <item><description><see cref="Compact"/> — a concise take on the matchup.</description></item>
/// <item><description><see cref="DefaultSpike"/> — when the matchup actually bites.</description></item>
/// </list>
/// </summary>
public sealed record MatchupTemplate(
    string Danger,
    string Opportunity,
    string Playstyle,
    string Compact,
    string DefaultSpike,
    string? ItemHint = null);

/// <summary>
/// Per-champion override layered on top of the class template. Empty fields mean "fall back to the
/// class template".
/// </summary>
public sealed record ChampionMatchupRule(
    string Archetype,
    string KeyAbility = "",
    string Spike = "",
    string? ItemHint = null);
