/*
 * Chooses the enemy most likely to face the local player in lane and builds matchup advice about
 * that champion. Analyze calls FindLaneOpponent, which narrows enemies first by shared normalized
 * position, then by champion lists in MatchupKnowledge, and ranks each shortlist with
 * ThreatWeight. A champion found in MatchupKnowledge.ChampionRules gets advice from its rule and
 * archetype template, ending with the value 0.92. Any other champion gets FallbackAdvice, built
 * from profile scores and ending with 0.62.
 */
using GalriVo.Core.LiveGame;
using GalriVo.Core.Localization;

namespace GalriVo.Core.Coaching;

public sealed class MatchupCoach
{
    /// <summary>
    /// Only these spellings are recognized; NormalizePosition maps anything else to UNKNOWN.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> PositionAliases = new Dictionary<string, string>
    {
        ["TOP"] = "TOP",
        ["JUNGLE"] = "JUNGLE",
        ["MIDDLE"] = "MIDDLE",
        ["MID"] = "MIDDLE",
        ["BOTTOM"] = "BOTTOM",
        ["BOT"] = "BOTTOM",
        ["ADC"] = "BOTTOM",
        ["UTILITY"] = "UTILITY",
        ["SUPPORT"] = "UTILITY",
    };

    /// <summary>
    /// Optional. Without it, FallbackAdvice uses the neutral score 5 for every trait.
    /// </summary>
    private ChampionProfileRepository? _profileRepository;

    public MatchupCoach(ChampionProfileRepository? profileRepository = null)
    {
        _profileRepository = profileRepository;
    }

    public MatchupAdvice? Analyze(LiveGameSummary game, LivePlayerSummary localPlayer)
    {
        var enemies = game.Players.Where(p => p.Team != localPlayer.Team).ToList();
        if (enemies.Count == 0) return null;

        var opponent = FindLaneOpponent(localPlayer, enemies);
        if (opponent is null) return null;

        if (MatchupKnowledge.ChampionRules.TryGetValue(opponent.ChampionName, out var rule))
        {
            // The indexer throws KeyNotFoundException if the rule's archetype has no template.
            var template = MatchupKnowledge.ArchetypeTemplates[rule.Archetype];
            return FromRule(opponent, rule, template);
        }

        return FallbackAdvice(opponent);
    }

    private LivePlayerSummary? FindLaneOpponent(LivePlayerSummary localPlayer, List<LivePlayerSummary> enemies)
    {
        var localPosition = NormalizePosition(localPlayer.Position);
        // An UNKNOWN local position never matches here, so the search moves on to the champion
        // lists.
        var samePosition = enemies.Where(e => NormalizePosition(e.Position) == localPosition && localPosition != "UNKNOWN").ToList();
        if (samePosition.Count > 0)
        {
            // MaxBy returns the first player with the highest weight when there is a tie.
            return samePosition.MaxBy(ThreatWeight);
        }

        if (localPosition == "UTILITY")
        {
            var supports = enemies.Where(p => MatchupKnowledge.SupportChampions.Contains(p.ChampionName)).ToList();
            if (supports.Count > 0) return supports.MaxBy(ThreatWeight);
        }

        if (localPosition == "BOTTOM")
        {
            var adcs = enemies.Where(p => MatchupKnowledge.AdcChampions.Contains(p.ChampionName)).ToList();
            if (adcs.Count > 0) return adcs.MaxBy(ThreatWeight);
        }

        if (localPosition == "JUNGLE")
        {
            var junglers = enemies.Where(p => MatchupKnowledge.JungleChampions.Contains(p.ChampionName)).ToList();
            if (junglers.Count > 0) return junglers.MaxBy(ThreatWeight);
        }

        // Otherwise any enemy with a known rule is preferred. As a last resort it picks the
        // strongest enemy, which is never null because Analyze has already rejected an empty list.
        var namedChampions = enemies.Where(p => MatchupKnowledge.ChampionRules.ContainsKey(p.ChampionName)).ToList();
        if (namedChampions.Count > 0) return namedChampions.MaxBy(ThreatWeight);

        return enemies.MaxBy(ThreatWeight);
    }

    private static MatchupAdvice FromRule(LivePlayerSummary opponent, ChampionMatchupRule rule, MatchupTemplate template)
    {
        // A non-empty key ability is added to the danger text in parentheses and to the
        // opportunity text in brackets.
        var keyAbilitySuffix = rule.KeyAbility.Length > 0 ? " (" + rule.KeyAbility + ")" : "";
        var danger = template.Danger + keyAbilitySuffix;
        var opportunity = template.Opportunity;
        if (rule.KeyAbility.Length > 0)
        {
            opportunity = opportunity + " [" + rule.KeyAbility + "]";
        }
        // An empty rule spike falls back to the template's default, and a null item hint falls
        // back to the template's hint.
        var spike = rule.Spike.Length > 0 ? rule.Spike : template.DefaultSpike;
        var itemHint = rule.ItemHint ?? template.ItemHint;
        return new MatchupAdvice(
            opponent.ChampionName,
            NormalizePosition(opponent.Position),
            "vs " + opponent.ChampionName,
            opponent.ChampionName + ": " + template.Compact,
            danger,
            opportunity,
            template.Playstyle,
            spike,
            itemHint,
            0.92);
    }

    private MatchupAdvice FallbackAdvice(LivePlayerSummary opponent)
    {
        // A score of 5 is kept for any trait when there is no repository or no profile.
        var physical = 5d; var magic = 5d; var cc = 5d; var frontline = 5d;
        var profile = _profileRepository?.GetByName(opponent.ChampionName);
        if (profile is not null)
        {
            physical = profile.PhysicalDamage;
            magic = profile.MagicDamage;
            cc = profile.CrowdControl;
            frontline = profile.Frontline;
        }

        string danger;
        string compact;
        string playstyle;
        // Crowd control is checked first, then the higher damage type, then frontline. A profile
        // with cc 7 and physical 9 therefore gets the crowd-control texts.
        if (cc >= 7)
        {
            danger = Strings.T("matchupCoach.ccDanger");
            compact = Strings.T("matchupCoach.ccCompact", opponent.ChampionName);
            playstyle = Strings.T("matchupCoach.ccPlaystyle");
        }
        else if (Math.Max(physical, magic) >= 7)
        {
            danger = Strings.T("matchupCoach.burstDanger");
            compact = Strings.T("matchupCoach.burstCompact", opponent.ChampionName);
            playstyle = Strings.T("matchupCoach.burstPlaystyle");
        }
        else if (frontline >= 7)
        {
            danger = Strings.T("matchupCoach.frontlineDanger");
            compact = Strings.T("matchupCoach.frontlineCompact", opponent.ChampionName);
            playstyle = Strings.T("matchupCoach.frontlinePlaystyle");
        }
        else
        {
            danger = Strings.T("matchupCoach.defaultDanger");
            compact = Strings.T("matchupCoach.defaultCompact", opponent.ChampionName);
            playstyle = Strings.T("matchupCoach.defaultPlaystyle");
        }

        // A damage type must lead by more than 1.5 to be named. Magic 7 against physical 5 picks
        // magic, while 6 against 5 is mixed.
        var itemHint = magic > physical + 1.5
            ? Strings.T("matchupCoach.damageMagic")
            : physical > magic + 1.5
                ? Strings.T("matchupCoach.damagePhysical")
                : Strings.T("matchupCoach.damageMixed");

        return new MatchupAdvice(
            opponent.ChampionName,
            NormalizePosition(opponent.Position),
            "vs " + opponent.ChampionName,
            compact,
            danger,
            Strings.T("matchupCoach.fallbackOpportunity"),
            playstyle,
            Strings.T("matchupCoach.fallbackPowerSpike"),
            Strings.T("matchupCoach.itemHintEstimated", itemHint),
            0.62);
    }

    private static string NormalizePosition(string position)
    {
        return PositionAliases.GetValueOrDefault(position.Trim().ToUpperInvariant(), "UNKNOWN");
    }

    private static double ThreatWeight(LivePlayerSummary player)
    {
        // For 5 kills, 2 deaths, 3 assists and level 10, the weight is 1 + 2.1 + 0.24 - 0.16 + 0.3
        // = 3.48.
        return 1 + player.Score.Kills * 0.42 + player.Score.Assists * 0.08 - player.Score.Deaths * 0.08 + player.Level * 0.03;
    }
}
