using System.Text.Json;
using GalriVo.Core.CoachSuite;
using GalriVo.Core.Draft;
using GalriVo.Core.ItemEngine;
using GalriVo.Core.Knowledge;
using GalriVo.Core.Models;
using GalriVo.Core.Runes;

namespace GalriVo.Core;

/// <summary>
/// Turns the champions of an IChampionRepository into tactical profiles rated 0–10 (5 is
/// neutral). Damage comes from the Data Dragon attack/magic grades, the other ratings from the
/// champion's item archetype, its Data Dragon defense/difficulty/resource and the champion sets
/// Core already holds. A manual entry in overrides.json ({ "roles": [..], "frontline": 8, .. })
/// sets the roles and replaces single ratings. Nothing is cached, so a refresh of the repository
/// underneath is seen at once and a miss is never remembered.
/// </summary>
public sealed class ChampionProfileRepository
{
    private static readonly string[] RatingNames =
    [
        "PhysicalDamage", "MagicDamage", "Frontline", "Engage", "Peel", "Mobility", "Scaling", "WaveClear",
        "SplitPush", "CrowdControl", "Teamfight", "EarlyGame", "AntiAd", "AntiAp", "AntiTank"
    ];

    /// <summary>
    /// Frontline, Engage, Peel, Mobility, Scaling, WaveClear, SplitPush, CrowdControl, Teamfight,
    /// EarlyGame, AntiAd, AntiAp, AntiTank for each archetype (rating indexes 2..14).
    /// </summary>
    private static readonly IReadOnlyDictionary<ChampionArchetype, int[]> ArchetypeRatings = new Dictionary<ChampionArchetype, int[]>
    {
        [ChampionArchetype.Marksman] = [2, 2, 2, 4, 8, 7, 5, 2, 7, 5, 3, 3, 8],
        [ChampionArchetype.AdCaster] = [3, 3, 2, 5, 6, 6, 5, 3, 6, 6, 3, 3, 5],
        [ChampionArchetype.AdAssassin] = [2, 4, 1, 8, 4, 5, 6, 3, 4, 7, 3, 3, 2],
        [ChampionArchetype.AdBruiser] = [6, 5, 2, 6, 5, 5, 8, 4, 6, 7, 6, 4, 6],
        [ChampionArchetype.ApMage] = [2, 3, 4, 3, 7, 8, 3, 6, 8, 5, 2, 4, 4],
        [ChampionArchetype.ApAssassin] = [2, 4, 1, 8, 5, 6, 5, 3, 5, 6, 2, 4, 3],
        [ChampionArchetype.ApBruiser] = [6, 5, 3, 5, 6, 6, 6, 5, 7, 6, 5, 5, 5],
        [ChampionArchetype.Tank] = [9, 7, 6, 4, 6, 4, 4, 8, 8, 5, 8, 7, 3],
        [ChampionArchetype.Enchanter] = [1, 2, 9, 4, 6, 3, 1, 5, 7, 5, 4, 5, 2],
        [ChampionArchetype.TankSupport] = [8, 8, 7, 4, 5, 2, 1, 8, 7, 6, 7, 6, 2],
        [ChampionArchetype.Hybrid] = [4, 4, 3, 5, 6, 6, 5, 4, 6, 5, 4, 4, 5],
    };

    private readonly IChampionRepository _champions;
    private readonly KnowledgeBase? _knowledge;
    private readonly ChampionClassifier _classifier = new();

    /// <summary>Without a knowledge base the manual layer comes from KnowledgeBase.Default.</summary>
    public ChampionProfileRepository(IChampionRepository champions, KnowledgeBase? knowledge = null)
    {
        _champions = champions;
        _knowledge = knowledge;
    }

    public ChampionProfile? GetByName(string name)
    {
        var trimmed = (name ?? "").Trim();
        if (trimmed.Length == 0) return null;
        var champion = _champions.GetChampionByName(trimmed)
            ?? _champions.GetAllChampions().FirstOrDefault(c => c.Name.Equals(trimmed, StringComparison.OrdinalIgnoreCase));
        return champion is null ? null : Build(champion);
    }

    public ChampionProfile? GetById(int championId)
    {
        var champion = _champions.GetChampion(championId);
        return champion is null ? null : Build(champion);
    }

    public IReadOnlyList<string> GetAllChampionNames() => _champions.GetAllChampions()
        .Select(c => c.Name)
        .Where(n => !string.IsNullOrWhiteSpace(n))
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToList();

    public RiotChampion? GetChampionData(int championId) => _champions.GetChampion(championId);

    private ChampionProfile Build(RiotChampion champion)
    {
        var name = champion.Name;
        // Enchanters carry the Support and Mage tags, which the classifier reads as ApMage.
        var archetype = RunePresets.Enchanters.Contains(name)
            ? ChampionArchetype.Enchanter
            : _classifier.Classify(champion, champion.PrimaryTag == "Support" ? "SUPPORT" : "");
        var ratings = new int[RatingNames.Length];
        ratings[0] = champion.Attack;
        ratings[1] = champion.Magic;
        ArchetypeRatings[archetype].CopyTo(ratings, 2);
        ratings[2] = (int)Math.Round((ratings[2] + champion.Defense) / 2.0, MidpointRounding.AwayFromZero);
        ratings[5] += (champion.Difficulty - 5) / 3;
        // Mana-less champions (energy, fury, none, ...) hold lanes longer.
        if (champion.Partype.Length > 0 && !champion.Partype.Equals("Mana", StringComparison.OrdinalIgnoreCase)) ratings[11] += 1;
        if (RunePresets.Tanks.Contains(name)) ratings[2] = Math.Max(ratings[2], 8);
        if (RunePresets.EngageOpponents.Contains(name) || PregamePlanner.Engage.Contains(name)) ratings[3] = Math.Max(ratings[3], 8);
        if (PregamePlanner.Scaling.Contains(name)) ratings[6] = Math.Max(ratings[6], 8);
        if (RunePresets.Bruisers.Contains(name)) ratings[8] = Math.Max(ratings[8], 7);
        if (PregamePlanner.Pick.Contains(name)) ratings[9] = Math.Max(ratings[9], 7);

        IReadOnlyList<string> roles = Array.Empty<string>();
        if ((_knowledge ?? KnowledgeBase.Default).Overrides.TryGetValue(name, out var manual) && manual.ValueKind == JsonValueKind.Object)
        {
            foreach (var property in manual.EnumerateObject())
            {
                if (property.NameEquals("roles") && property.Value.ValueKind == JsonValueKind.Array)
                {
                    roles = property.Value.EnumerateArray()
                        .Where(v => v.ValueKind == JsonValueKind.String)
                        .Select(v => PatchMetaSnapshot.NormalizeRole(v.GetString()!))
                        .Where(v => v.Length > 0)
                        .Distinct()
                        .ToList();
                    continue;
                }
                var index = Array.FindIndex(RatingNames, n => n.Equals(property.Name, StringComparison.OrdinalIgnoreCase));
                if (index >= 0 && property.Value.ValueKind == JsonValueKind.Number && property.Value.TryGetInt32(out var value)) ratings[index] = value;
            }
        }

        for (var i = 0; i < ratings.Length; i++) ratings[i] = Math.Clamp(ratings[i], 0, 10);
        return new ChampionProfile(champion.ChampionId, name, roles,
            ratings[0], ratings[1], ratings[2], ratings[3], ratings[4], ratings[5], ratings[6], ratings[7], ratings[8], ratings[9], ratings[10], ratings[11], ratings[12], ratings[13], ratings[14]);
    }
}
