using GalriVo.Core.CoachSuite;
using GalriVo.Core.Coaching;
using GalriVo.Core.Localization;
using GalriVo.Core.Models;
using GalriVo.Core.Runes;

namespace GalriVo.Core.Draft;

/// <summary>What a champion brings to a team plan.</summary>
public sealed record DraftTraits(
    bool ReliableEngage,
    bool Dive,
    bool GlobalPressure,
    bool Poke,
    bool Pick,
    bool Protect,
    bool Disengage,
    bool SplitPush);

/// <summary>
/// Draft traits from the champion sets Core already holds (rune presets, pre-game sets, matchup
/// archetypes) and the 0–10 profile ratings, and the team plan they add up to.
/// </summary>
public static class DraftTraitCatalog
{
    /// <summary>
    /// A plan needs at least two members that carry it and a clear lead over every other plan;
    /// otherwise, and for an empty team, the team is Balanced. Teammates' lanes are unknown, so
    /// their traits are read without a role.
    /// </summary>
    public static CompositionArchetype Detect(IReadOnlyList<ChampionProfile> team, string normalizedRole)
    {
        if (team.Count == 0) return CompositionArchetype.Balanced;
        var traits = team.Select(member => For(member, "")).ToList();
        var hasCarry = team.Any(member => member.Scaling >= 8);
        var counts = new Dictionary<CompositionArchetype, int>
        {
            [CompositionArchetype.Engage] = traits.Count(t => t.ReliableEngage),
            [CompositionArchetype.Dive] = traits.Count(t => t.Dive),
            [CompositionArchetype.Poke] = traits.Count(t => t.Poke),
            [CompositionArchetype.Pick] = traits.Count(t => t.Pick),
            [CompositionArchetype.ProtectCarry] = hasCarry ? traits.Count(t => t.Protect) : 0,
            [CompositionArchetype.SplitPush] = traits.Count(t => t.SplitPush),
            [CompositionArchetype.Scaling] = team.Count(member => member.Scaling >= 8),
        };
        var best = counts.Values.Max();
        if (best < 2 || counts.Values.Count(value => value == best) > 1) return CompositionArchetype.Balanced;
        return counts.First(pair => pair.Value == best).Key;
    }

    public static DraftTraits For(ChampionProfile profile, string normalizedRole)
    {
        var name = profile.Name;
        var archetype = MatchupKnowledge.ChampionRules.TryGetValue(name, out var rule) ? rule.Archetype : "";
        var roaming = normalizedRole is "" or "JUNGLE" or "SUPPORT";
        return new DraftTraits(
            ReliableEngage: RunePresets.EngageOpponents.Contains(name) || PregamePlanner.Engage.Contains(name)
                || archetype is "engage_support" or "tank_jungler" || (profile.Engage >= 8 && profile.CrowdControl >= 7),
            Dive: archetype is "assassin_jungler" or "early_jungler"
                || (profile.Mobility >= 7 && (profile.Engage >= 6 || RunePresets.Assassins.Contains(name) || RunePresets.Bruisers.Contains(name))),
            GlobalPressure: roaming && profile.Mobility >= 7 && profile.EarlyGame >= 7,
            Poke: RunePresets.PokeOpponents.Contains(name) || PregamePlanner.Poke.Contains(name) || archetype == "poke_support",
            Pick: PregamePlanner.Pick.Contains(name) || archetype == "hook_support",
            Protect: RunePresets.Enchanters.Contains(name) || archetype == "enchanter_support" || profile.Peel >= 8,
            Disengage: profile.Peel >= 7 && profile.CrowdControl >= 6,
            SplitPush: normalizedRole != "SUPPORT" && profile.SplitPush >= 8);
    }

    /// <summary>Confidence runs 0.25–1: from 0.75 high, from 0.5 medium, below that low.</summary>
    public static string ConfidenceTier(double confidence) => confidence switch
    {
        >= 0.75 => Strings.T("draft.confidenceTier.high"),
        >= 0.5 => Strings.T("draft.confidenceTier.medium"),
        _ => Strings.T("draft.confidenceTier.low")
    };
}
