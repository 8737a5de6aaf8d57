/*
 * Builds a fixed list of item paths from up to three recommendation names and an optional threat
 * profile, with no randomness or outside state. Three base branches (standard, ahead, behind) are
 * always produced. Threat shares can then add at most one armor or magic-resist branch, plus
 * optional anti-heal and anti-tank branches, so the result has three to six entries.
 */
using GalriVo.Core.ItemEngine;

namespace GalriVo.Core.CoachSuite;

/// <summary>Build deterministic pentru trei ramuri contextuale; nu cere echipament al utilizatorului.</summary>
public sealed class BuildBranchPlanner
{
    public IReadOnlyList<BuildBranch> Plan(
        IEnumerable<string>? recommendations = null,
        ThreatAnalysis? threats = null,
        string role = "UNKNOWN")
    {
        // Keeps the first three non-blank recommendations, trimmed; a null sequence yields an
        // empty list.
        var core = (recommendations?.Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value.Trim()).ToList()
            ?? [])
            .Take(3)
            .ToList();
        // The placeholder names ensure core[0] exists, which the behind, anti-resistance and
        // anti-tank branches index directly.
        if (core.Count == 0) core.AddRange(["core de rol", "boots potriviți"]);
        var branches = new List<BuildBranch>
        {
            new("standard", "Standard", "meci echilibrat", core, "Păstrează sinergia principală a campionului și rolului."),
            new("ahead", "Când ești în avantaj", "ai tempo și supraviețuiești burst-ului",
                new List<string>(core.Take(2)) { "power spike ofensiv" }, "Convertește avantajul fără defensivă prematură."),
            new("behind", "Când ești în urmă", "mori înainte să-ți folosești kitul",
                new List<string> { "componentă ieftină", "rezistență relevantă", core[0] }, "Cumpără eficient și evită un obiect scump fără componente utile.")
        };

        // Without threats both shares default to 0.5, so neither resistance branch is added.
        // Example: 0.62 physical against 0.38 magic passes 0.62 >= 0.50 and adds anti-ad.
        var ad = threats?.PhysicalShare ?? 0.5;
        var ap = threats?.MagicShare ?? 0.5;
        if (ad >= ap + 0.12)
            branches.Add(new BuildBranch("anti-ad", "Contra AD", "echipa adversă este predominant fizică", new[] { "Plated Steelcaps", "armor eficient", core[0] }, $"Profil advers estimat la {ad:P0} damage fizic."));
        else if (ap >= ad + 0.12)
            branches.Add(new BuildBranch("anti-ap", "Contra AP", "echipa adversă este predominant magică", new[] { "Mercury's Treads", "magic resist", core[0] }, $"Profil advers estimat la {ap:P0} damage magic."));

        // Missing threat values count as 0, so anti-heal and anti-tank appear only when a profile
        // reaches 0.42 or 0.55 respectively.
        if ((threats?.HealingThreat ?? 0) >= 0.42)
            branches.Add(new BuildBranch("anti-heal", "Anti-heal", "healing-ul advers este ridicat", new List<string> { "componentă anti-heal" }.Concat(core.Take(2)).ToList(), "Cumpără anti-heal numai când sursele adverse îl justifică."));
        if ((threats?.FrontlineThreat ?? 0) >= 0.55)
            branches.Add(new BuildBranch("anti-tank", "Anti-tank", "două sau mai multe ținte rezistente", new[] { "penetrare", "damage procentual", core[0] }, "Nu consuma toate sloturile pe burst contra frontline-ului."));

        return branches;
    }
}
