/*
 * Turns each live game snapshot into at most one macro advice item, and keeps that item across
 * calls unless something clearly better appears. Recommend gets candidates from BuildCandidates,
 * which combines checks on alive counts, jungler deaths, gold and kill totals with EventCandidates
 * and RoleCandidate. It then sorts them by priority and weighs the best against the advice it
 * returned last time. The instance stores the last advice, the game time it was adopted and the
 * last game time seen, so calls should come in game-time order for one match. Reset clears that
 * state.
 */
using GalriVo.Core.LiveGame;
using GalriVo.Core.Localization;

namespace GalriVo.Core.Coaching;

/// <summary>
/// Stabilizes live macro advice so the assistant does not bounce on every update.
/// A high-priority state change can interrupt immediately, but lower-priority
/// changes wait until the current advice has had enough time to be readable.
/// </summary>
public sealed class LiveMacroCoach
{
    /// <summary>
    /// Minimum game time an adopted advice is kept before a lower-ranked rival may replace it. With
    /// 0, a rival replaces it on the next call, as long as game time has not gone backwards.
    /// </summary>
    private readonly double _holdSeconds;
    private MacroAdvice? _lastAdvice;
    /// <summary>
    /// Game time at which _lastAdvice was last switched by Accept. Reissuing the same code does not
    /// update it, so the advice's age keeps growing.
    /// </summary>
    private double _lastChangeTime;
    /// <summary>
    /// Used only to notice game time jumping backwards on the next call.
    /// </summary>
    private double _lastGameTime;

    public LiveMacroCoach(double holdSeconds = 20)
    {
        // A negative hold is clamped to zero.
        _holdSeconds = Math.Max(0, holdSeconds);
    }

    public void Reset()
    {
        _lastAdvice = null;
        _lastChangeTime = 0;
        _lastGameTime = 0;
    }

    public MacroAdvice? Recommend(LiveGameSummary game, LivePlayerSummary localPlayer)
    {
        // A drop of more than 30 in game time clears all stored state, while smaller backward
        // jitter is tolerated. With a last time of 900, a time of 860 resets (890 < 900), but 875
        // does not (905 >= 900).
        if (game.GameTime + 30 < _lastGameTime)
        {
            Reset();
        }

        _lastGameTime = game.GameTime;
        var candidates = BuildCandidates(game, localPlayer);
        // Clearing here means the next non-empty call adopts its best candidate at once, without
        // waiting out any hold.
        if (candidates.Count == 0)
        {
            _lastAdvice = null;
            return null;
        }

        // Sorts by descending priority. Every code shown has its own priority, so there are no
        // ties to break.
        candidates.Sort((a, b) => b.Priority.CompareTo(a.Priority));
        var best = candidates[0];
        // ToDictionary throws on a repeated key. Each code is added at most once per
        // BuildCandidates call: the branches are exclusive, EventCandidates stops at its first
        // match and RoleCandidate returns one item.
        var byCode = candidates.ToDictionary(a => a.Code);

        if (_lastAdvice is null)
        {
            return Accept(best, game.GameTime);
        }

        // The previous advice no longer applies to the current state, so the hold is skipped.
        if (!byCode.TryGetValue(_lastAdvice.Code, out var stableCandidate))
        {
            return Accept(best, game.GameTime);
        }

        if (best.Code == _lastAdvice.Code)
        {
            // Stores the fresh candidate so changed text, such as a respawn timer, is shown.
            // _lastChangeTime is left alone.
            _lastAdvice = stableCandidate;
            return stableCandidate;
        }

        var stableAge = game.GameTime - _lastChangeTime;
        // Urgent means at least 12 priority points above the current advice. From RECALL_HIGH_GOLD
        // (84), OUTNUMBERED_HARD (100 >= 96) switches at once. ENEMY_JUNGLER_DEAD (91 < 96) must
        // wait until the hold has passed.
        var urgent = best.Priority >= stableCandidate.Priority + 12;
        if (stableAge >= _holdSeconds || urgent)
        {
            return Accept(best, game.GameTime);
        }

        // The held advice is still returned with this call's data, not the stored copy.
        _lastAdvice = stableCandidate;
        return stableCandidate;
    }

    private MacroAdvice Accept(MacroAdvice advice, double gameTime)
    {
        _lastAdvice = advice;
        _lastChangeTime = gameTime;
        return advice;
    }

    /// <summary>
    /// Collects every advice that applies to the snapshot, in no particular order; Recommend does
    /// the ranking. Allies and enemies are split by comparing each player's Team with the local
    /// player's team.
    /// </summary>
    private List<MacroAdvice> BuildCandidates(LiveGameSummary game, LivePlayerSummary localPlayer)
    {
        var allies = game.Players.Where(p => p.Team == localPlayer.Team).ToList();
        var enemies = game.Players.Where(p => p.Team != localPlayer.Team).ToList();
        // An empty list makes Recommend clear its stored advice and return null.
        if (allies.Count == 0 || enemies.Count == 0) return new List<MacroAdvice>();

        var aliveAllies = allies.Count(p => !p.IsDead);
        var aliveEnemies = enemies.Count(p => !p.IsDead);
        // Positive when allies have more players alive. Three alive allies against five alive
        // enemies gives -2, which triggers OUTNUMBERED_HARD.
        var numberDelta = aliveAllies - aliveEnemies;
        var allyKills = allies.Sum(p => p.Score.Kills);
        var enemyKills = enemies.Sum(p => p.Score.Kills);
        var scoreDelta = allyKills - enemyKills;
        var localPosition = NormalizePosition(localPlayer.Position);
        // The first player on each side whose normalized position is JUNGLE, or null if there is
        // none.
        var enemyJungler = FindPosition(enemies, "JUNGLE");
        var allyJungler = FindPosition(allies, "JUNGLE");
        var candidates = new List<MacroAdvice>();

        if (localPlayer.IsDead)
        {
            candidates.Add(new MacroAdvice(
                "LOCAL_DEAD_PLAN",
                72,
                AdviceSeverity.Info,
                Strings.T("macroCoach.localDeadPlan.title"),
                Strings.T("macroCoach.localDeadPlan.compact"),
                Strings.T("macroCoach.localDeadPlan.reason", Math.Max(0, Math.Round(localPlayer.RespawnTimer))),
                Strings.T("macroCoach.localDeadPlan.action")));
        }

        // The two outnumbered cases exclude each other, and being down by one counts only from
        // game time 420.
        if (numberDelta <= -2)
        {
            candidates.Add(new MacroAdvice(
                "OUTNUMBERED_HARD",
                100,
                AdviceSeverity.Danger,
                Strings.T("macroCoach.outnumberedHard.title"),
                Strings.T("macroCoach.outnumberedHard.compact", aliveAllies, aliveEnemies),
                Strings.T("macroCoach.outnumberedHard.reason"),
                Strings.T("macroCoach.outnumberedHard.action")));
        }
        else if (numberDelta == -1 && game.GameTime >= 420)
        {
            candidates.Add(new MacroAdvice(
                "OUTNUMBERED_ONE",
                88,
                AdviceSeverity.Caution,
                Strings.T("macroCoach.outnumberedOne.title"),
                Strings.T("macroCoach.outnumberedOne.compact", aliveAllies, aliveEnemies),
                Strings.T("macroCoach.outnumberedOne.reason"),
                Strings.T("macroCoach.outnumberedOne.action")));
        }

        if (numberDelta >= 2)
        {
            candidates.Add(new MacroAdvice(
                "NUMERIC_ADVANTAGE",
                96,
                AdviceSeverity.Opportunity,
                Strings.T("macroCoach.numericAdvantage.title"),
                Strings.T("macroCoach.numericAdvantage.compact", aliveAllies, aliveEnemies),
                Strings.T("macroCoach.numericAdvantage.reason"),
                Strings.T("macroCoach.numericAdvantage.action")));
        }

        // The property pattern also fails when no enemy jungler was found.
        if (enemyJungler is { IsDead: true })
        {
            candidates.Add(new MacroAdvice(
                "ENEMY_JUNGLER_DEAD",
                91,
                AdviceSeverity.Opportunity,
                Strings.T("macroCoach.enemyJunglerDead.title"),
                Strings.T("macroCoach.enemyJunglerDead.compact"),
                Strings.T("macroCoach.enemyJunglerDead.reason", enemyJungler.ChampionName, Math.Max(0, Math.Round(enemyJungler.RespawnTimer))),
                Strings.T("macroCoach.enemyJunglerDead.action")));
        }

        // Only added when the enemy jungler is not also dead, so this and ENEMY_JUNGLER_DEAD never
        // appear together.
        if (allyJungler is { IsDead: true } && enemyJungler is not { IsDead: true })
        {
            candidates.Add(new MacroAdvice(
                "ALLY_JUNGLER_DEAD",
                87,
                AdviceSeverity.Caution,
                Strings.T("macroCoach.allyJunglerDead.title"),
                Strings.T("macroCoach.allyJunglerDead.compact"),
                Strings.T("macroCoach.allyJunglerDead.reason", allyJungler.ChampionName),
                Strings.T("macroCoach.allyJunglerDead.action")));
        }

        candidates.AddRange(EventCandidates(game, localPlayer));

        // Gold advice needs a known gold value and a living local player.
        if (game.LocalGold is { } gold && !localPlayer.IsDead)
        {
            // High-gold advice is skipped when allies are ahead by two or more. Gold 2000 with
            // numberDelta 3 then falls through to the medium-gold branch, which applies from game
            // time 480.
            if (gold >= 1800 && numberDelta < 2)
            {
                candidates.Add(new MacroAdvice(
                    "RECALL_HIGH_GOLD",
                    84,
                    AdviceSeverity.Caution,
                    Strings.T("macroCoach.recallHighGold.title"),
                    Strings.T("macroCoach.recallHighGold.compact", $"{gold:0}"),
                    Strings.T("macroCoach.recallHighGold.reason"),
                    Strings.T("macroCoach.recallHighGold.action")));
            }
            else if (gold >= 1200 && game.GameTime >= 480)
            {
                candidates.Add(new MacroAdvice(
                    "RECALL_MEDIUM_GOLD",
                    62,
                    AdviceSeverity.Info,
                    Strings.T("macroCoach.recallMediumGold.title"),
                    Strings.T("macroCoach.recallMediumGold.compact", $"{gold:0}"),
                    Strings.T("macroCoach.recallMediumGold.reason"),
                    Strings.T("macroCoach.recallMediumGold.action")));
            }
        }

        // A kill difference of six or more either way counts only from game time 600.
        if (scoreDelta <= -6 && game.GameTime >= 600)
        {
            candidates.Add(new MacroAdvice(
                "TEAM_BEHIND",
                67,
                AdviceSeverity.Caution,
                Strings.T("macroCoach.teamBehind.title"),
                Strings.T("macroCoach.teamBehind.compact"),
                Strings.T("macroCoach.teamBehind.reason", allyKills, enemyKills),
                Strings.T("macroCoach.teamBehind.action")));
        }
        else if (scoreDelta >= 6 && game.GameTime >= 600)
        {
            candidates.Add(new MacroAdvice(
                "TEAM_AHEAD",
                61,
                AdviceSeverity.Opportunity,
                Strings.T("macroCoach.teamAhead.title"),
                Strings.T("macroCoach.teamAhead.compact"),
                Strings.T("macroCoach.teamAhead.reason", allyKills, enemyKills),
                Strings.T("macroCoach.teamAhead.action")));
        }

        // Adds at most one role-based item.
        var roleCandidate = RoleCandidate(game, localPlayer, localPosition, numberDelta);
        if (roleCandidate is not null) candidates.Add(roleCandidate);

        return candidates;
    }

    /// <summary>
    /// Scans recent events from EventParser, keeping only those credited to the local team. The
    /// first objective or structure event in the parser's order yields a single item and ends the
    /// scan, so only one of the two codes can appear.
    /// </summary>
    private static List<MacroAdvice> EventCandidates(LiveGameSummary game, LivePlayerSummary localPlayer)
    {
        var result = new List<MacroAdvice>();
        foreach (var recent in EventParser.RecentEvents(game.RawData, game.GameTime, game.Players, 22))
        {
            if (recent.Side != localPlayer.Team) continue;
            switch (recent.Name)
            {
                case "DragonKill" or "BaronKill" or "HeraldKill":
                    result.Add(new MacroAdvice(
                        "AFTER_OBJECTIVE_RESET",
                        78,
                        AdviceSeverity.Info,
                        Strings.T("macroCoach.afterObjectiveReset.title"),
                        Strings.T("macroCoach.afterObjectiveReset.compact"),
                        Strings.T("macroCoach.afterObjectiveReset.reason"),
                        Strings.T("macroCoach.afterObjectiveReset.action")));
                    return result;
                case "TurretKilled" or "InhibKilled":
                    result.Add(new MacroAdvice(
                        "AFTER_STRUCTURE",
                        74,
                        AdviceSeverity.Opportunity,
                        Strings.T("macroCoach.afterStructure.title"),
                        Strings.T("macroCoach.afterStructure.compact"),
                        Strings.T("macroCoach.afterStructure.reason"),
                        Strings.T("macroCoach.afterStructure.action")));
                    return result;
            }
        }

        return result;
    }

    /// <summary>
    /// Rules are checked in order and the first match wins. Before game time 420, every role gets
    /// EARLY_WAVE. TOP before 840, MIDDLE and any other position reach the last check, which
    /// returns MID_GAME_GROUP only when not outnumbered, and null otherwise.
    /// </summary>
    private static MacroAdvice? RoleCandidate(LiveGameSummary game, LivePlayerSummary localPlayer, string localPosition, int numberDelta)
    {
        if (game.GameTime < 420)
        {
            return new MacroAdvice(
                "EARLY_WAVE",
                38,
                AdviceSeverity.Info,
                Strings.T("macroCoach.earlyWave.title"),
                Strings.T("macroCoach.earlyWave.compact"),
                Strings.T("macroCoach.earlyWave.reason"),
                Strings.T("macroCoach.earlyWave.action"));
        }

        if (localPosition == "UTILITY")
        {
            return new MacroAdvice(
                "SUPPORT_VISION",
                53,
                AdviceSeverity.Info,
                Strings.T("macroCoach.supportVision.title"),
                Strings.T("macroCoach.supportVision.compact"),
                Strings.T("macroCoach.supportVision.reason"),
                Strings.T("macroCoach.supportVision.action"));
        }

        if (localPosition == "BOTTOM")
        {
            return new MacroAdvice(
                "ADC_SAFE_WAVE",
                49,
                AdviceSeverity.Info,
                Strings.T("macroCoach.adcSafeWave.title"),
                Strings.T("macroCoach.adcSafeWave.compact"),
                Strings.T("macroCoach.adcSafeWave.reason"),
                Strings.T("macroCoach.adcSafeWave.action"));
        }

        if (localPosition == "TOP" && game.GameTime >= 840)
        {
            return new MacroAdvice(
                "TOP_SIDE_PRESSURE",
                48,
                AdviceSeverity.Info,
                Strings.T("macroCoach.topSidePressure.title"),
                Strings.T("macroCoach.topSidePressure.compact"),
                Strings.T("macroCoach.topSidePressure.reason"),
                Strings.T("macroCoach.topSidePressure.action"));
        }

        if (localPosition == "JUNGLE")
        {
            return new MacroAdvice(
                "JUNGLE_TEMPO",
                51,
                AdviceSeverity.Info,
                Strings.T("macroCoach.jungleTempo.title"),
                Strings.T("macroCoach.jungleTempo.compact"),
                Strings.T("macroCoach.jungleTempo.reason"),
                Strings.T("macroCoach.jungleTempo.action"));
        }

        if (numberDelta >= 0)
        {
            return new MacroAdvice(
                "MID_GAME_GROUP",
                44,
                AdviceSeverity.Info,
                Strings.T("macroCoach.midGameGroup.title"),
                Strings.T("macroCoach.midGameGroup.compact"),
                Strings.T("macroCoach.midGameGroup.reason"),
                Strings.T("macroCoach.midGameGroup.action"));
        }

        return null;
    }

    private static LivePlayerSummary? FindPosition(List<LivePlayerSummary> players, string position)
    {
        return players.FirstOrDefault(p => NormalizePosition(p.Position) == position);
    }

    /// <summary>
    /// Trims and uppercases the value, then maps the listed aliases. Any other non-empty value
    /// passes through unchanged, and an empty one becomes UNKNOWN. For example, " adc " becomes
    /// BOTTOM and "jungle" becomes JUNGLE.
    /// </summary>
    private static string NormalizePosition(string position)
    {
        var normalized = position.Trim().ToUpperInvariant();
        return new Dictionary<string, string>
        {
            ["SUPPORT"] = "UTILITY",
            ["ADC"] = "BOTTOM",
            ["BOT"] = "BOTTOM",
            ["MID"] = "MIDDLE",
        }.GetValueOrDefault(normalized, normalized.Length > 0 ? normalized : "UNKNOWN");
    }
}
