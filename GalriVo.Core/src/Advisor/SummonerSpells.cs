/*
 * Recommends a summoner-spell pair for a champion and position, with an optional alternative.
 * Flash is always the first spell. The second comes from a switch on the normalized position,
 * where the top, mid and support branches also check the champion against RunePresets name lists.
 * A known burst opponent can then replace the alternative with Cleanse.
 */
using GalriVo.Core.Localization;
using GalriVo.Core.Runes;

namespace GalriVo.Core.Advisor;

public sealed record SummonerSpellRecommendation(
    string ChampionName,
    string Position,
    string PrimarySpell,
    string SecondarySpell,
    IReadOnlyList<string> Reasons,
    string Alternative,
    string AlternativeReason)
{
    /// <summary>
    /// Joins the two spells, e.g. "Flash + Smite".
    /// </summary>
    public string CompactSummary => $"{PrimarySpell} + {SecondarySpell}";
}

public sealed class SummonerSpellAdvisor
{
    public SummonerSpellRecommendation Recommend(
        string championName,
        string position,
        string? opponentName = null)
    {
        // A null name becomes empty and surrounding spaces are cut, so the RunePresets lookups and
        // the returned record use the trimmed name.
        var champion = (championName ?? "").Trim();
        var pos = RunePresets.NormalizePosition(position);
        var reasons = new List<string>();

        string secondary;
        string? alternative = null;
        string? alternativeReason = null;

        // Each branch adds exactly one reason, so Reasons always holds one entry. Jungle, mid, top
        // champions outside the bruiser and assassin lists, and unmatched positions leave the
        // alternative and its reason null.
        switch (pos)
        {
            case "jungle":
                secondary = "Smite";
                reasons.Add(Strings.T("spellAdvisor.jungleSmite"));
                break;

            case "top":
                secondary = "Teleport";
                reasons.Add(Strings.T("spellAdvisor.topTeleport"));
                if (RunePresets.Bruisers.Contains(champion) || RunePresets.Assassins.Contains(champion))
                {
                    alternative = "Ghost";
                    alternativeReason = Strings.T("spellAdvisor.ghostDuelist");
                }
                break;

            case "mid":
                if (RunePresets.Mages.Contains(champion) || RunePresets.AdCasters.Contains(champion) || RunePresets.Assassins.Contains(champion))
                {
                    secondary = "Ignite";
                    reasons.Add(Strings.T("spellAdvisor.midIgniteKillPressure"));
                }
                else
                {
                    secondary = "Teleport";
                    reasons.Add(Strings.T("spellAdvisor.midTeleportScaling"));
                }
                break;

            case "adc":
                secondary = "Heal";
                reasons.Add(Strings.T("spellAdvisor.adcHeal"));
                alternative = "Cleanse";
                alternativeReason = Strings.T("spellAdvisor.cleanseHeavyCc");
                break;

            case "support":
                if (RunePresets.Enchanters.Contains(champion) || RunePresets.ApSupports.Contains(champion))
                {
                    secondary = "Exhaust";
                    reasons.Add(Strings.T("spellAdvisor.supportExhaust"));
                }
                else
                {
                    secondary = "Ignite";
                    reasons.Add(Strings.T("spellAdvisor.supportIgniteEngage"));
                }
                alternative = "Heal";
                alternativeReason = Strings.T("spellAdvisor.healPeel");
                break;

            default:
                secondary = "Ignite";
                reasons.Add(Strings.T("spellAdvisor.genericIgnite"));
                break;
        }

        // Ajustare contextuală opțională: contra de burst, Cleanse devine alternativa relevantă.
        var opp = (opponentName ?? "").Trim();
        // The is-pattern groups all three positions, so this needs a non-empty opponent found in
        // BurstOpponents and a mid, adc or support position. It overwrites any earlier
        // alternative, so a support's Heal becomes Cleanse, while top and jungle results are never
        // changed.
        if (opp.Length > 0 && RunePresets.BurstOpponents.Contains(opp) && pos is "mid" or "adc" or "support")
        {
            alternative = "Cleanse";
            alternativeReason = Strings.T("spellAdvisor.cleanseVsBurst", opp);
        }

        return new SummonerSpellRecommendation(
            champion,
            pos,
            "Flash",
            secondary,
            reasons,
            alternative,
            alternativeReason);
    }
}
