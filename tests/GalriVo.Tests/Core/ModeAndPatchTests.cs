/*
 * Checks GameModeDetector, which turns a JSON config, a marker manifest and gameflow or live JSON
 * into a GameVariant with a confidence, and PatchExplanationBuilder, which sorts patch-note lines
 * into directions, folds them into a verdict and lists public patch names for a client version.
 * Each detector reads files written into a temporary folder owned by the test instance and deleted
 * in Dispose.
 */
using System.Text.Json;
using GalriVo.Core.Draft;
using GalriVo.Core.LiveGame;
using GalriVo.Core.ModeEngine;

namespace GalriVo.Tests.Core;

public class ModeAndPatchTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("galrivo-mode").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private string Write(string name, string json)
    {
        var path = Path.Combine(_folder, name);
        File.WriteAllText(path, json);
        return path;
    }

    private GameModeDetector Detector(string config = "{}", string manifest = "{}") => new(
        ModeDetectionConfig.Load(Write("game_mode_config.json", config)),
        new ClassicDataRepository(Write("classic_manifest.json", manifest)));

    /// <summary>
    /// Clone detaches the element from its JsonDocument, so it stays valid however long a test
    /// holds it.
    /// </summary>
    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement.Clone();

    [Fact]
    public void GameMode_FromGameflowSessionQueue()
    {
        // Queue ids may be strings or numbers. Queue 4200 matches, so the result is Classic at 1.0
        // with no fallback, and map 11 is still reported though only map 33 is configured.
        var detector = Detector("""{"classic_queue_ids": ["4100", 4200], "classic_map_ids": [33]}""");

        var detection = detector.Detect(null, Json("""{"gameData":{"queue":{"id":4200},"mapId":11}}"""));

        Assert.Equal(GameVariant.LeagueClassic, detection.Variant);
        Assert.Equal(1.0, detection.Confidence);
        Assert.Equal(4200, detection.QueueId);
        Assert.Equal(11, detection.MapId);
        Assert.False(detection.FallbackUsed);
    }

    [Fact]
    public void GameMode_FromLiveData()
    {
        // Manifest markers match trimmed and without case, so " Ahri " finds the live "ahri" and
        // the game reads as Modern at 0.99.
        var detector = Detector(manifest: """{"modern_champion_markers": [" Ahri "], "classic_item_markers": ["Old Blade"]}""");
        LivePlayerSummary Player(string champion, string item) =>
            new("p", "p#1", champion, "ORDER", 1, "MIDDLE", false, false, 0, new(0, 0, 0, 0, 0), [new(item, false, 100)]);
        var live = new LiveGameSummary(60, 500, [Player("Annie", "Doran's Ring"), Player("ahri", "Long Sword")],
            Json("""{"gameData":{"gameMode":"CLASSIC","mapNumber":11}}"""));

        var detection = detector.DetectLiveGame(live);

        Assert.Equal(GameVariant.Modern, detection.Variant);
        Assert.Equal(0.99, detection.Confidence);
        Assert.Equal(11, detection.MapId);
        Assert.Equal("League modern", detection.DisplayName);

        var classic = detector.DetectLiveGame(live with { Players = [Player("Ahri", " old blade ")] });
        Assert.Equal(GameVariant.LeagueClassic, classic.Variant); // a Classic item outranks modern champions
    }

    /// <summary>
    /// Rows trace the rules: game mode CLASSIC alone falls back to Modern at 0.35, a queue name
    /// containing classic gives 0.97, a configured map 33 gives 0.98, safe_fallback turns the
    /// fallback into Unknown at 0.1, an override is trimmed, matched without case and wins at 1.0,
    /// and config text that is not JSON still lets the queue-name rule work.
    /// </summary>
    [Theory]
    [InlineData("{}", """{"gameData":{"gameMode":"CLASSIC"}}""", GameVariant.Modern, 0.35, true)]       // CLASSIC game mode is no marker
    [InlineData("{}", """{"gameData":{"queueName":"League Classic Draft"}}""", GameVariant.LeagueClassic, 0.97, false)]
    [InlineData("""{"classic_map_ids":[33]}""", """{"gameData":{"mapNumber":33}}""", GameVariant.LeagueClassic, 0.98, false)]
    [InlineData("""{"safe_fallback":"UNKNOWN"}""", "{}", GameVariant.Unknown, 0.1, true)]
    [InlineData("""{"override":" Classic ","classic_queue_ids":[1]}""", "{}", GameVariant.LeagueClassic, 1.0, false)]
    [InlineData("not json", """{"gameData":{"queueName":"classic rift"}}""", GameVariant.LeagueClassic, 0.97, false)]
    public void GameMode_RulesInOrder(string config, string live, GameVariant variant, double confidence, bool fallback)
    {
        var detection = Detector(config).Detect(Json(live));

        Assert.Equal(variant, detection.Variant);
        Assert.Equal(confidence, detection.Confidence);
        Assert.Equal(fallback, detection.FallbackUsed);
    }

    [Fact]
    public void PatchExplanation_FromEntries()
    {
        PatchEntry[] entries =
        [
            new("Annie", "", [("Q", "Damage: 80 ⇒ 90")]),
            new("Kai'Sa", "Riot context", [("Q - Icathian Rain", "Damage: 40/55/70 ⇒ 45/60/75"), ("E", "Cooldown: 16 ⇒ 14"), ("W", "Bug fix: 10 ⇒ 5")]),
        ];

        // The name "kaisa" finds the "Kai'Sa" entry despite case and apostrophe. Damage 40/55/70 ⇒
        // 45/60/75 rises and cooldown 16 ⇒ 14 falls, both buffs, and the Bug fix line is quality,
        // so the verdict is buff.
        var explanation = PatchExplanationBuilder.Build("14.3", "kaisa", entries, "http://127.0.0.1/notes", "en");

        Assert.True(explanation.Changed);
        Assert.Equal("Kai'Sa", explanation.ChampionName);
        Assert.Equal("Riot context", explanation.RiotContext);
        Assert.Equal(["buff", "buff", "quality"], explanation.Changes.Select(c => c.Direction));
        Assert.Equal(GalriVo.Core.Localization.Strings.T("patch.verdict.buff"), explanation.Verdict);

        // A champion with no entry gives Changed false and no changes.
        var unchanged = PatchExplanationBuilder.Build("14.3", "Zed", entries, "", "en");
        Assert.False(unchanged.Changed);
        Assert.Empty(unchanged.Changes);
    }

    /// <summary>
    /// Rows: Bug fix means quality whatever the numbers; a lower cooldown is a buff and a higher
    /// cost a nerf; with unequal value counts the last values are compared, 30 against 25, so less
    /// damage is a nerf; removed reads as a nerf and New effect as a buff; equal numbers give
    /// adjustment; and 1,5 is read as a value below 2.
    /// </summary>
    [Theory]
    [InlineData("W", "Bug fix: damage 10 ⇒ 5", "quality")]
    [InlineData("Q", "Cooldown: 10/9/8 ⇒ 8/7/6", "buff")]
    [InlineData("E", "Mana cost: 50 ⇒ 60", "nerf")]
    [InlineData("R", "Damage: 10/20/30 ⇒ 15/25", "nerf")]  // trailing values compared
    [InlineData("Passive", "Bonus armor removed", "nerf")]
    [InlineData("Passive", "New effect: heals allies", "buff")]
    [InlineData("Q", "Range: 500 ⇒ 500", "adjustment")]
    [InlineData("Q", "Damage: 1,5 ⇒ 2", "buff")]
    public void PatchExplanation_ClassifiesChange(string section, string text, string expected)
    {
        Assert.Equal(expected, PatchExplanationBuilder.Classify(section, text));
    }

    /// <summary>
    /// One buff and one nerf make mixed, while a quality line leaves the other line's direction as
    /// the verdict.
    /// </summary>
    [Theory]
    [InlineData("Q", "Damage: 80 ⇒ 90", "E", "Cooldown: 8 ⇒ 9", "mixed")]
    [InlineData("Q", "Damage: 90 ⇒ 80", "E", "Bug fix", "nerf")]
    [InlineData("Q", "Range: 500 ⇒ 500", "E", "Bug fix", "adjustment")]
    public void PatchExplanation_VerdictCountsDirections(string s1, string t1, string s2, string t2, string verdict)
    {
        var explanation = PatchExplanationBuilder.Build("14.3", "Ahri", [new("Ahri", "", [(s1, t1), (s2, t2)])], "", "en");

        Assert.Equal(GalriVo.Core.Localization.Strings.T($"patch.verdict.{verdict}"), explanation.Verdict);
    }

    /// <summary>
    /// A version with major 15 yields 25.3 ahead of 15.3, 14.24 yields only itself, the leading
    /// zero of 25.03 is dropped, and a non-numeric version yields nothing.
    /// </summary>
    [Theory]
    [InlineData("15.3.612.1234", new[] { "25.3", "15.3" })]
    [InlineData("14.24", new[] { "14.24" })]
    [InlineData("25.03", new[] { "25.3" })]
    [InlineData("latest", new string[0])]
    public void PatchExplanation_PublicPatchCandidates(string version, string[] expected)
    {
        Assert.Equal(expected, PatchExplanationBuilder.PublicPatchCandidates(version));
    }
}
