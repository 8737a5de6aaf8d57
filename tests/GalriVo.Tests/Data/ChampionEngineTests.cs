/*
 * Exercises the advice engines over the roster the shared fixture downloaded: draft
 * recommendations with bans and data-health notes, the draft simulator, modern and classic item
 * recommenders, matchup coaching and rune advice. Several tests copy how a program service
 * assembles its engine, and most assertions check rules such as pool membership, exclusion of
 * banned and picked champions and catalog confirmation rather than exact scores.
 */
using System.Text.Json;
using GalriVo.Core;
using GalriVo.Core.ClassicItems;
using GalriVo.Core.Coaching;
using GalriVo.Core.Draft;
using GalriVo.Core.ItemEngine;
using GalriVo.Core.LiveGame;
using GalriVo.Core.Localization;
using GalriVo.Core.Models;
using GalriVo.Core.Runes;

namespace GalriVo.Tests.Data;

/// <summary>
/// The advice engines built as the App builds them, over the CachedChampionRepository filled
/// from the Data Dragon stand-in.
/// </summary>
[Collection(DataDragonCollection.Name)]
public sealed class ChampionEngineTests(DataDragonFixture fixture)
{
    /// <summary>
    /// The null-forgiving lookup fails the test at once if the name is not in the roster.
    /// </summary>
    private int Id(string name) => fixture.Champions.GetChampionByName(name)!.ChampionId;

    /// <summary>
    /// Every player is level 9 with the same score; the summoner name is the champion name with
    /// #EUW appended.
    /// </summary>
    private static LivePlayerSummary Player(string champion, string team, string position, params LiveItemSummary[] items) =>
        new(champion, champion + "#EUW", champion, team, 9, position, false, false, 0, new LiveScoreSummary(2, 1, 3, 80, 5), items);

    [Fact]
    public void DraftRecommendationsWithBansAlternativesAndWhyNot()
    {
        // As ChampSelectPollingService: MID pool narrowed to known profiles, no patch meta.
        var profiles = new ChampionProfileRepository(fixture.Champions);
        const string role = "MID";
        var pool = ChampionPools.ByRole[role].Where(name => profiles.GetByName(name) is not null).ToList();
        List<int> allies = [Id("Leona"), Id("Jinx")];
        List<int> enemies = [Id("Darius"), Id("Zed")];
        HashSet<int> banned = [Id("Syndra")];
        HashSet<int> selected = [.. allies, .. enemies];
        // Ahri and Lux form the owned set that feeds the Owned section; Syndra is banned and the
        // four picks are taken, and bans must avoid both groups.
        var context = new DraftRuntimeContext(allies.Count, enemies.Count, true, false, new HashSet<int> { Id("Ahri"), Id("Lux") });

        var sections = DraftRecommendationBuilder.Build(
            new ChampionRecommender(profiles, pool, null, "15.24", context),
            role, allies, enemies, banned, selected, context.OwnedChampionIds, 5, 5);
        var allyProfiles = allies.Select(profiles.GetById).OfType<ChampionProfile>().ToList();
        var bans = new BanRecommender(profiles).Recommend(role, allyProfiles, sections.General, banned.Concat(selected).ToHashSet(), 3);
        // No patch meta is passed, giving meta-missing; the profiles-missing note is expected to
        // name Viktor, a MID pool name without a known profile.
        var health = DraftDataHealth.Evaluate("15.24", null, role, profiles.GetAllChampionNames());

        Assert.NotEmpty(sections.General);
        Assert.All(sections.General, r => Assert.Contains(r.Champion.Name, pool));
        Assert.All(sections.Owned, r => Assert.Contains(r.Champion.Name, new[] { "Ahri", "Lux" }));
        Assert.NotEmpty(sections.Alternatives!);
        // Syndra is explained as already banned, and Zed, an enemy pick, appears with his own
        // reason.
        Assert.Contains(sections.WhyNot!, x => x.ChampionName == "Syndra" && x.Reason == "Already banned");
        Assert.Contains(sections.WhyNot!, x => x.ChampionName == "Zed");
        Assert.InRange(bans.Count, 1, 3);
        Assert.DoesNotContain(bans, b => banned.Contains(b.ChampionId) || selected.Contains(b.ChampionId));
        Assert.Equal(["meta-missing", "profiles-missing"], health.Select(i => i.Code));
        Assert.Contains("Viktor", health[1].Message);
    }

    [Fact]
    public void DraftSimulatorRanksTheRolePoolAndReportsUnknownNames()
    {
        var simulator = new DraftSimulator(new ChampionProfileRepository(fixture.Champions));

        // Names are trimmed and matched without case, so " ahri " resolves; only Nobody is
        // reported unknown, and every result stays in the ADC pool.
        var result = simulator.Simulate(new DraftSimulationRequest("ADC", ["Leona", " ahri "], ["Darius", "Zed", "Nobody"], 5));

        Assert.Equal(["Nobody"], result.UnknownChampions);
        Assert.NotEmpty(result.Recommendations);
        Assert.All(result.Recommendations, r => Assert.Contains(r.Champion.Name, ChampionPools.ByRole["ADC"]));
    }

    [Fact]
    public async Task ItemRecommendationsFromTheStandInItemData()
    {
        // As LiveGamePollingService.GetOrBuildItemEngineAsync.
        var version = await fixture.Downloader.GetLatestVersionAsync();
        JsonElement itemData = await fixture.Downloader.GetItemDataAsync(version);
        var catalog = ItemCatalog.FromDataDragon(itemData);
        var engine = new RecommendationEngine(fixture.Champions, catalog);
        List<OwnedItem> owned = [new("Berserker's Greaves", false, 3006), new("Infinity Edge", false, 3031)];
        List<EnemyContext> enemies = [new("Darius", 9, 3, 1, 2, 90, []), new("Malphite", 9, 1, 1, 4, 80, [new("Sunfire Aegis", false, 3068)])];

        var (threats, recommendations) = engine.Recommend("Jinx", "BOTTOM", owned, enemies, 900, 3000);

        // Health Potion is expected to be missing from this catalog, and Plated Steelcaps, id
        // 3047, counted as boots.
        Assert.Null(catalog.GetByName("Health Potion"));
        Assert.True(catalog.IsBootItem(new OwnedItem("Plated Steelcaps", false, 3047)));
        Assert.NotNull(threats);
        Assert.NotEmpty(recommendations);
        // Each recommendation's id must agree with the catalog entry of its name, and neither the
        // owned Infinity Edge nor any boots may be offered.
        Assert.All(recommendations, r => Assert.Equal(r.ItemId, catalog.GetByName(r.Name)?.ItemId));
        Assert.DoesNotContain(recommendations, r => r.Name == "Infinity Edge" || catalog.GetById(r.ItemId)!.Boots);
        // An unknown champion gives no recommendations rather than an error.
        Assert.Empty(engine.Recommend("Nobody", "BOTTOM", owned, enemies, 900, 3000).Recommendations);
    }

    [Fact]
    public void ClassicItemsFollowTheArchetypeOfTheChampionData()
    {
        // As LiveGamePollingService: the shipped Knowledge files, synced with the client's
        // items.json. Darius's Data Dragon tags and grades make him an AD bruiser.
        var recommender = new ClassicItemRecommender(fixture.Champions);
        // Only one of the two client entries counts as matched, which leaves the repository in
        // client-partial mode.
        var matched = recommender.SyncClientCatalog(JsonDocument.Parse("""[{"id":3071,"name":"Black Cleaver"},{"id":1056,"name":"Doran's Ring"}]""").RootElement);
        var local = Player("Darius", "ORDER", "TOP", new("Mercury's Treads", false, 1200), new("Frozen Mallet", false, 3300));
        List<LivePlayerSummary> players = [local, Player("Annie", "CHAOS", "MIDDLE"), Player("Malphite", "CHAOS", "TOP")];

        // Three picks are asked for; Black Cleaver carries the client id 3071 and is confirmed,
        // while Spirit Visage, absent from the synced list, is not.
        var (_, recommendations) = recommender.Recommend(local, players, 3);

        Assert.Equal((1, "client-partial"), (matched, recommender.Repository.CatalogMode));
        Assert.Equal(["Black Cleaver", "Spirit Visage", "Atma's Impaler"], recommendations.Select(r => r.Name));
        Assert.Equal((3071, true), (recommendations[0].ItemId, recommendations[0].CatalogConfirmed));
        Assert.False(recommendations[1].CatalogConfirmed);
    }

    [Fact]
    public void MatchupCoachingFallsBackToTheOpponentsProfile()
    {
        // Malphite has no matchup rule, so the advice comes from his profile (crowd control 8).
        var coach = new MatchupCoach(new ChampionProfileRepository(fixture.Champions));
        var local = Player("Garen", "ORDER", "TOP");
        var game = new LiveGameSummary(600, 1200, [local, Player("Malphite", "CHAOS", "TOP"), Player("Ahri", "CHAOS", "MIDDLE")], default);

        // The enemy in the local TOP position is chosen, and without a matchup rule the profile
        // fallback gives confidence 0.62 and the crowd-control danger text.
        var advice = coach.Analyze(game, local)!;

        Assert.Equal("Malphite", advice.EnemyChampion);
        Assert.Equal(0.62, advice.Confidence);
        Assert.Equal(Strings.T("matchupCoach.ccDanger"), advice.Danger);
    }

    [Fact]
    public async Task RuneDataSyncValidatesTheRecommendedPage()
    {
        var advisor = new ModernRuneAdvisor();
        // Before any sync the recommended page carries a warning.
        Assert.NotNull(advisor.Recommend("Ahri", "MID").Recommended.Warning);

        var runes = await fixture.Downloader.GetRunesDataAsync(fixture.Version);
        // Syncing the served rune data reports 66 names; afterwards the page is validated, the
        // warning is gone and the keystone is among the synced names.
        var names = advisor.SyncClientCatalog(runes);
        var advice = advisor.Recommend("Ahri", "MID");

        Assert.Equal(66, names);
        Assert.True(advice.CatalogValidated);
        Assert.Null(advice.Recommended.Warning);
        Assert.Contains(advice.Recommended.Keystone, advisor.AvailableRuneNames!);
    }
}
