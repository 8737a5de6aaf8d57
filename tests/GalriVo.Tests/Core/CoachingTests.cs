/*
 * Drives LiveMacroCoach, PostGameAnalyzer and PostGameEnricher with hand-built LiveGameSummary
 * snapshots. Player and Game build ten players whose names, Riot IDs and champions all come from
 * team and slot, and the slot also picks the position. The local player is always ORDER slot 2
 * (MIDDLE). The hold tests feed rising game times to one coach instance, because that coach keeps
 * its last advice between Recommend calls and the expected codes depend on call order.
 */
using System.Text.Json;
using GalriVo.Core.CoachSuite;
using GalriVo.Core.Coaching;
using GalriVo.Core.LiveGame;

namespace GalriVo.Tests.Core;

public class CoachingTests
{
    private static readonly string[] Positions = ["TOP", "JUNGLE", "MIDDLE", "BOTTOM", "UTILITY"];

    /// <summary>
    /// Slot 2 of ORDER becomes "ORDER2" / "ORDER2#EUW" playing "ChampORDER2". A dead player gets 12
    /// in the field after the dead flag, a living one 0.
    /// </summary>
    private static LivePlayerSummary Player(string team, int slot, bool dead = false, int kills = 0, int deaths = 0, int assists = 0, int cs = 0, double wards = 0) =>
        new($"{team}{slot}", $"{team}{slot}#EUW", $"Champ{team}{slot}", team, 9, Positions[slot], false, dead, dead ? 12 : 0,
            new LiveScoreSummary(kills, deaths, assists, cs, wards), []);

    /// <summary>Five a side; the local player is ORDER mid (slot 2).</summary>
    private static LiveGameSummary Game(double time, int[]? deadAllies = null, int[]? deadEnemies = null, double? gold = null, string raw = "{}")
    {
        // A null dead list compares as not true, so everyone is alive. ORDER players come first,
        // which puts the local player at index 2.
        var players = Enumerable.Range(0, 5).Select(i => Player("ORDER", i, deadAllies?.Contains(i) == true))
            .Concat(Enumerable.Range(0, 5).Select(i => Player("CHAOS", i, deadEnemies?.Contains(i) == true)))
            .ToList();
        // Clone gives the root element its own copy, so it does not depend on the JsonDocument
        // parsed here.
        return new LiveGameSummary(time, gold, players, JsonDocument.Parse(raw).RootElement.Clone());
    }

    private static LivePlayerSummary Local(LiveGameSummary game) => game.Players[2];

    [Fact]
    public void MacroCoach_OutnumberedWarnsFirst()
    {
        // Two allies dead at 900 s with 2000 gold: the outnumbered warning is expected to win over
        // any recall advice.
        var game = Game(900, deadAllies: [0, 1], gold: 2000);

        var advice = new LiveMacroCoach().Recommend(game, Local(game));

        Assert.Equal("OUTNUMBERED_HARD", advice!.Code);
        Assert.Equal(AdviceSeverity.Danger, advice.Severity);
    }

    /// <summary>
    /// Rows show 300 s giving early-wave advice and 900 s giving grouping advice. At 900 s, 1900
    /// gold gives the high-gold recall and 1300 the medium one.
    /// </summary>
    [Theory]
    [InlineData(300, null, "EARLY_WAVE")]
    [InlineData(900, null, "MID_GAME_GROUP")]
    [InlineData(900, 1900.0, "RECALL_HIGH_GOLD")]
    [InlineData(900, 1300.0, "RECALL_MEDIUM_GOLD")]
    public void MacroCoach_QuietGameAdvice(double time, double? gold, string code)
    {
        var game = Game(time, gold: gold);

        Assert.Equal(code, new LiveMacroCoach().Recommend(game, Local(game))!.Code);
    }

    [Fact]
    public void MacroCoach_HoldsAdviceUnlessUrgentOrStale()
    {
        var coach = new LiveMacroCoach(holdSeconds: 20);
        LiveGameSummary game;

        // Enemy slot 1 is the JUNGLE position, so its death gives the jungler advice at 500 s.
        game = Game(500, deadEnemies: [1]);
        Assert.Equal("ENEMY_JUNGLER_DEAD", coach.Recommend(game, Local(game))!.Code);
        // 96 is only 5 above 91: held until the hold time has passed.
        game = Game(505, deadEnemies: [1, 3, 4]);
        Assert.Equal("ENEMY_JUNGLER_DEAD", coach.Recommend(game, Local(game))!.Code);
        // At 521 s, 21 s have passed since the advice at 500 s, which exceeds the 20-second hold.
        game = Game(521, deadEnemies: [1, 3, 4]);
        Assert.Equal("NUMERIC_ADVANTAGE", coach.Recommend(game, Local(game))!.Code);
        // 100 is not urgent over 96, but the held advice is no longer produced.
        game = Game(525, deadAllies: [0, 1, 3]);
        Assert.Equal("OUTNUMBERED_HARD", coach.Recommend(game, Local(game))!.Code);
        // 84 is at least 12 above the held 44, which is still produced: switched at once.
        coach = new LiveMacroCoach(holdSeconds: 20);
        game = Game(600);
        Assert.Equal("MID_GAME_GROUP", coach.Recommend(game, Local(game))!.Code);
        game = Game(602, gold: 1900);
        Assert.Equal("RECALL_HIGH_GOLD", coach.Recommend(game, Local(game))!.Code);
        // An ally-side objective event is advice only for the ally team.
        game = Game(530, raw: """{"events":{"Events":[{"EventName":"DragonKill","EventTime":525,"KillerName":"ORDER1"}]}}""");
        // The dragon kill at 525 s is checked at 530 s. KillerName ORDER1 matches an ally summoner
        // name, while the CHAOS1 case below falls back to grouping.
        Assert.Equal("AFTER_OBJECTIVE_RESET", new LiveMacroCoach().Recommend(game, Local(game))!.Code);
        game = Game(530, raw: """{"events":{"Events":[{"EventName":"DragonKill","EventTime":525,"KillerName":"CHAOS1"}]}}""");
        Assert.Equal("MID_GAME_GROUP", new LiveMacroCoach().Recommend(game, Local(game))!.Code);
    }

    [Fact]
    public void PostGame_AnalyzesFinalSnapshot()
    {
        // The local player is first with 5 kills and 7 assists. The team's kills are 5+15 = 20,
        // giving (5+7)/20 = 60% participation, because CHAOS0's 9 kills do not count. 210 CS over
        // 1800 s (30 min) is 7.0 per minute, and 3 deaths over 30 min is 1.0 per ten minutes.
        var players = new List<LivePlayerSummary>
        {
            Player("ORDER", 2, kills: 5, deaths: 3, assists: 7, cs: 210, wards: 30),
            Player("ORDER", 0, kills: 15), Player("CHAOS", 0, kills: 9),
        };
        var game = new LiveGameSummary(1800, null, players, default);
        // Each snapshot is time, CS, deaths, then two more counts. CS at 10 is expected as 70,
        // from the 610-second entry. Deaths before 15 is expected as 1, from the 900-second entry.
        PostGameTimelineSnapshot[] timeline = [new(300, 30, 0, 1, 1), new(610, 70, 1, 2, 4), new(900, 110, 1, 6, 4)];

        var report = new PostGameAnalyzer().Analyze(game, players[0], timeline);

        Assert.Equal("MID", report.Role);
        Assert.Equal(60, report.KillParticipation, 3);
        Assert.Equal(7.0, report.CsPerMinute, 3);
        Assert.Equal(1.0, report.DeathsPerTenMinutes, 3);
        Assert.Equal(70, report.CsAt10);
        Assert.Equal(1, report.DeathsBefore15);
        Assert.Equal("ORDER2#EUW", report.DisplayName);
        Assert.Equal("consistency", report.NextGoal.Code);
        Assert.Equal(3, report.KeyMoments.Count); // cs at 10, deaths at 15, kill swing
    }

    /// <summary>
    /// The rows imply this goal order: early deaths, CS at 10, kill participation, vision, then
    /// consistency. For UTILITY, 30 wards over 30 min is 1.0 per minute, under the 1.2 bar, so
    /// vision is flagged, while 40 (about 1.33) passes. For JUNGLE, 10 kills of the team's 20 gives
    /// 50% participation, which is flagged ahead of vision.
    /// </summary>
    [Theory]
    [InlineData("MIDDLE", 3, 70, 30, 1.0, "early_deaths")]
    [InlineData("MIDDLE", 1, 55, 30, 1.0, "cs_at_10")]
    [InlineData("JUNGLE", 1, 55, 30, 1.0, "vision")]     // jungle CS target is 50
    [InlineData("JUNGLE", 1, 55, 10, 20.0, "kp")]
    [InlineData("UTILITY", 1, 10, 30, 30.0, "vision")]   // no CS goal, vision bar 1.2
    [InlineData("UTILITY", 1, 10, 30, 40.0, "consistency")]
    public void PostGame_GoalFollowsPriority(string position, int deathsAt15, int csAt10, int kills, double wards, string goal)
    {
        // The with expression replaces the slot-0 TOP position with the row's position, keeping
        // the rest of the generated player.
        var local = Player("ORDER", 0, kills: kills, deaths: 1, cs: 200, wards: wards) with { Position = position };
        var game = new LiveGameSummary(1800, null, [local, Player("ORDER", 1, kills: 10)], default);

        var report = new PostGameAnalyzer().Analyze(game, local, [new(600, csAt10, 0, 0, 0), new(900, csAt10 + 40, deathsAt15, 0, 0)]);

        Assert.Equal(goal, report.NextGoal.Code);
    }

    [Fact]
    public void PostGame_EnrichKeepsReportNameWithoutAccountDisplayName()
    {
        var players = new List<LivePlayerSummary> { Player("ORDER", 2) };
        var report = new PostGameAnalyzer().Analyze(new LiveGameSummary(1200, null, players, default), players[0]);
        // The account JSON holds only summonerLevel and no display-name fields. The report's
        // "ORDER2#EUW" is therefore expected to stay, split at '#' into game name and tag line.
        using var account = JsonDocument.Parse("""{"summonerLevel":30}""");

        var enriched = new PostGameEnricher().Enrich(report, account.RootElement, null, null, "14.3");

        Assert.Equal("ORDER2#EUW", enriched.DisplayName);
        Assert.Equal("ORDER2", enriched.GameName);
        Assert.Equal("EUW", enriched.TagLine);
        Assert.Equal(30, enriched.SummonerLevel);
    }
}
