/*
 * Scores how well a champion profile fills what a team is missing. NeedScore multiplies each need
 * by the profile's matching trait and a fixed weight, adding a reason for any term that reaches 4.
 * It counts only the damage type the team needs more, then subtracts flat penalties for poor fits.
 * ScoreBreakdown holds separately computed parts of a total that starts from a base of 10 and
 * removes penalties.
 */
using GalriVo.Core.Draft;
using GalriVo.Core.Localization;
using GalriVo.Core.Models;

namespace GalriVo.Core.Scoring;

public sealed record TeamNeeds(
    double Frontline,
    double Engage,
    double Peel,
    double CrowdControl,
    double PhysicalDamage,
    double MagicDamage,
    double Scaling);

public static class NeedScore
{
    public static ScoreResult Calculate(ChampionProfile profile, TeamNeeds needs)
    {
        var result = new ScoreResult();
        // Frontline carries the heaviest weight and scaling the lightest. For example, need 8
        // times frontline 9 times 0.34 gives 24.48, well past the reason threshold of 4.
        var frontline = needs.Frontline * profile.Frontline * 0.34;
        result.Points += frontline;
        if (frontline >= 4) result.Reasons.Add(Strings.T("needScore.frontline"));
        var engage = needs.Engage * profile.Engage * 0.28;
        result.Points += engage;
        if (engage >= 4) result.Reasons.Add(Strings.T("needScore.engage"));
        var peel = needs.Peel * profile.Peel * 0.16;
        result.Points += peel;
        if (peel >= 4) result.Reasons.Add(Strings.T("needScore.peel"));
        var cc = needs.CrowdControl * profile.CrowdControl * 0.18;
        result.Points += cc;
        if (cc >= 4) result.Reasons.Add(Strings.T("needScore.crowdControl"));
        var scaling = needs.Scaling * profile.Scaling * 0.1;
        result.Points += scaling;
        if (scaling >= 4) result.Reasons.Add(Strings.T("needScore.scaling"));

        var (physical, magic) = DraftDamageIdentity.Damage(profile);
        // When the magic and physical needs are equal, neither damage term is added.
        if (needs.MagicDamage > needs.PhysicalDamage)
        {
            var magicPoints = needs.MagicDamage * magic * 0.24;
            result.Points += magicPoints;
            if (magicPoints >= 4) result.Reasons.Add(Strings.T("needScore.needsMagicDamage"));
        }
        else if (needs.PhysicalDamage > needs.MagicDamage)
        {
            var physicalPoints = needs.PhysicalDamage * physical * 0.24;
            result.Points += physicalPoints;
            if (physicalPoints >= 4) result.Reasons.Add(Strings.T("needScore.needsPhysicalDamage"));
        }

        // The three penalties are independent and stack. A low-frontline, physical-heavy pick for
        // a team needing frontline and magic loses 18.
        if (profile.Frontline <= 3 && needs.Frontline >= 7)
        {
            result.Points -= 10;
            result.Warnings.Add(Strings.T("needScore.warnLowFrontline"));
        }
        if (physical >= 8 && needs.MagicDamage >= 7)
        {
            result.Points -= 8;
            result.Warnings.Add(Strings.T("needScore.warnMorePhysical"));
        }
        if (magic >= 8 && needs.PhysicalDamage >= 7)
        {
            result.Points -= 8;
            result.Warnings.Add(Strings.T("needScore.warnMoreMagic"));
        }
        return result;
    }
}

public sealed class ScoreBreakdown
{
    public double Base { get; set; } = 10;
    public double Need { get; set; }
    public double Counter { get; set; }
    public double Synergy { get; set; }
    public double AntiAd { get; set; }
    public double AntiAp { get; set; }
    public double AntiTank { get; set; }
    public double Teamfight { get; set; }
    public double PatchMeta { get; set; }
    public double Penalties { get; set; }
    /// <summary>
    /// Penalties is kept as a positive amount and subtracted only in Total.
    /// </summary>
    public double PositiveTotal => Base + Need + Counter + Synergy + AntiAd + AntiAp + AntiTank + Teamfight + PatchMeta;
    public double Total => PositiveTotal - Penalties;
}
