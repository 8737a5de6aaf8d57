/*
 * Checks the rule-based advisors (rune page, skill order, summoner spells, pre-game plan) by
 * calling their Recommend or Build methods with fixed champions, positions and opponents and
 * asserting on the advice returned. Each test makes a fresh advisor, so no state carries between
 * tests. The one ordered dependency is inside RunePage_SyncedCatalogValidatesAndClearsWarning,
 * where SyncClientCatalog must run before Recommend for the advice to come back validated.
 */
using System.Text.Json;
using GalriVo.Core.Advisor;
using GalriVo.Core.CoachSuite;
using GalriVo.Core.Runes;

namespace GalriVo.Tests.Core;

public class AdvisorTests
{
    [Fact]
    public void RunePage_StandardWithoutOpponent_AlternativesDefensiveThenAggressive()
    {
        // No opponent is passed, so Standard is expected. Before any catalog sync the advice is
        // unvalidated and must carry a warning.
        var advice = new ModernRuneAdvisor().Recommend("Ahri", "MIDDLE");

        Assert.Equal(RuneVariant.Standard, advice.Recommended.Variant);
        Assert.Equal([RuneVariant.Defensive, RuneVariant.Aggressive], advice.Alternatives.Select(p => p.Variant));
        Assert.False(advice.CatalogValidated);
        Assert.NotNull(advice.Recommended.Warning);
    }

    /// <summary>
    /// Positions use mixed spellings ("mid", "utility", "bottom"). Leona as the opponent gives
    /// Defensive for Lulu but Standard for Jinx, so the engage rule is expected to apply only to
    /// the support position.
    /// </summary>
    [Theory]
    [InlineData("Ahri", "mid", "Zed", RuneVariant.Defensive)]      // burst opponent
    [InlineData("Lulu", "utility", "Leona", RuneVariant.Defensive)] // engage opponent, support only
    [InlineData("Jinx", "bottom", "Leona", RuneVariant.Standard)]
    public void RunePage_OpponentPicksVariant(string champion, string position, string opponent, RuneVariant expected)
    {
        var advice = new ModernRuneAdvisor().Recommend(champion, position, opponent);

        Assert.Equal(expected, advice.Recommended.Variant);
        // The recommended variant must never repeat among the alternatives. With an opponent
        // given, exactly two reasons are expected.
        Assert.DoesNotContain(advice.Alternatives, p => p.Variant == expected);
        Assert.Equal(2, advice.Recommended.Reasons.Count);
    }

    [Fact]
    public void RunePage_SyncedCatalogValidatesAndClearsWarning()
    {
        var advisor = new ModernRuneAdvisor();
        // The catalog has one rune name at the top level and one nested under slots and runes. The
        // expected count of 2 shows both levels are read.
        using var doc = JsonDocument.Parse("""[{"name":"Electrocute"},{"slots":[{"runes":[{"name":"Sudden Impact"}]}]}]""");

        Assert.Equal(2, advisor.SyncClientCatalog(doc.RootElement));
        var advice = advisor.Recommend("Ahri", "mid");
        Assert.True(advice.CatalogValidated);
        Assert.Null(advice.Recommended.Warning);
        // A whitespace-only champion is expected to throw even after a successful sync.
        Assert.Throws<ArgumentException>(() => advisor.Recommend("  ", "mid"));
    }

    [Fact]
    public void SkillOrder_LevelOneTakesOpeningSkill()
    {
        // With no ability ranks passed at level 1, one point is expected to be unspent and the
        // opening skill to be available at once.
        var skill = new SkillOrderAdvisor().Recommend("Ahri", "MID", 1);

        Assert.Equal("Q", skill.NextKey);
        Assert.True(skill.AvailableNow);
        Assert.Equal(1, skill.UnspentPoints);
        Assert.Equal("Q > W > E", skill.MaxOrderText);
    }

    /// <summary>
    /// Each row is a level followed by the ranks in Q, W, E and R. For level 8, 3+1+2+1 = 7 points
    /// are spent, leaving 1 for Q, the first skill in the max order. At 18, 5+5+5+3 = 18 are spent,
    /// so NextKey is null.
    /// </summary>
    [Theory]
    [InlineData(2, 1, 0, 0, 0, "E")]   // opening Q/E/W
    [InlineData(3, 1, 0, 1, 0, "W")]
    [InlineData(6, 2, 1, 2, 0, "R")]   // ultimate at 6
    [InlineData(8, 3, 1, 2, 1, "Q")]   // priority after the opening
    [InlineData(11, 5, 1, 3, 1, "R")]
    [InlineData(18, 5, 5, 5, 3, null)] // all points spent
    public void SkillOrder_FollowsRanksSpent(int level, int q, int w, int e, int r, string? expected)
    {
        // The W key is passed in lower case, yet the level-3 row expects "W", so the returned key
        // is upper case whatever the input case.
        AbilityState[] abilities = [new("Q", "Orb", q), new("w", "Fox-Fire", w), new("E", "Charm", e), new("R", "Spirit Rush", r)];

        var skill = new SkillOrderAdvisor().Recommend("Ahri", "MID", level, abilities);

        Assert.Equal(expected, skill.NextKey);
        // Unspent points are the level minus all ranks spent, clamped at zero.
        Assert.Equal(Math.Max(0, level - q - w - e - r), skill.UnspentPoints);
    }

    [Theory]
    [InlineData("Lee Sin", "jungle", null, "Smite", null)]
    [InlineData("Darius", "top", "Zed", "Teleport", "Ghost")]   // top keeps its own alternative
    [InlineData("Ornn", "top", null, "Teleport", null)]
    [InlineData("Ahri", "middle", null, "Ignite", null)]
    [InlineData("Kayle", "mid", null, "Teleport", null)]
    [InlineData("Jinx", "bottom", "Zed", "Heal", "Cleanse")]
    [InlineData("Lulu", "utility", null, "Exhaust", "Heal")]
    [InlineData("Leona", "support", "Zed", "Ignite", "Cleanse")] // burst replaces Heal
    public void SummonerSpells_ByRoleChampionAndOpponent(string champion, string position, string? opponent, string secondary, string? alternative)
    {
        // The champion is padded with spaces, and ChampionName is expected back without them.
        var spells = new SummonerSpellAdvisor().Recommend(" " + champion + " ", position, opponent);

        Assert.Equal("Flash", spells.PrimarySpell);
        Assert.Equal(secondary, spells.SecondarySpell);
        Assert.Equal(alternative, spells.Alternative);
        Assert.Equal(champion, spells.ChampionName);
    }

    [Fact]
    public void PregamePlan_BuildsEverySection()
    {
        var plan = new PregamePlanner().Build("Alistar", "support", "Thresh", ["Alistar", "Jinx"], ["Thresh", "Ahri"], 1.4, "Celestial Opposition");

        // The lower-case "support" is expected back as "SUPPORT".
        Assert.Equal("SUPPORT", plan.Role);
        Assert.Equal(1, plan.RoleConfidence);
        Assert.Equal("Engage", plan.Combos[0].Title);
        Assert.Equal(4, plan.MatchupWarnings.Count); // opponent line, two generic, enemy pick
        Assert.Equal(4, plan.PowerSpikes.Count);
        Assert.NotEmpty(plan.Recalls);
        Assert.Equal(3, plan.WinConditions.Count);
        Assert.Contains("Thresh", plan.LanePlan[0]);
    }

    /// <summary>
    /// Zed is always listed as an enemy. Passing him as the opponent raises the warning count from
    /// 3 to 4 for ADC but leaves MID at 3.
    /// </summary>
    [Theory]
    [InlineData("ADC", null, 3)]
    [InlineData("MID", "Zed", 3)]
    [InlineData("ADC", "Zed", 4)]
    public void PregamePlan_WarningsFollowRoleAndOpponent(string role, string? opponent, int expected)
    {
        var plan = new PregamePlanner().Build("Jinx", role, opponent, enemyNames: ["Zed"]);

        Assert.Equal(expected, plan.MatchupWarnings.Count);
    }

    [Fact]
    public void PregamePlan_WinConditionFollowsAllyComposition()
    {
        var planner = new PregamePlanner();
        // Builds a Jinx ADC plan for the given allies and keeps only the first win condition, so
        // the cases below compare compositions alone.
        string Condition(params string[] allies) => planner.Build("Jinx", "ADC", allyNames: allies).WinConditions[0].Condition;

        // Leona with Jinx sets the engage condition, and adding Xerath in place of Jinx keeps it.
        // The chain then shows poke (Xerath), scaling (Jinx alone) and Garen each give a different
        // condition.
        var engage = Condition("Leona", "Jinx");
        Assert.Equal(engage, Condition("Leona", "Xerath"));          // engage before poke
        Assert.NotEqual(engage, Condition("Xerath", "Jinx"));
        Assert.NotEqual(Condition("Xerath"), Condition("Jinx"));      // poke before scaling
        Assert.NotEqual(Condition("Jinx"), Condition("Garen"));
    }
}
