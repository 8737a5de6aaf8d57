/*
 * Runs the full item recommendation pipeline for the local player. It looks up the champion,
 * analyzes enemy threats, classifies the archetype and detects problems from the threats. It then
 * hands everything to ItemReasoner and finally publishes that run's diagnostics and passes them to
 * the debug writer.
 */
namespace GalriVo.Core.ItemEngine;

public sealed class RecommendationEngine
{
    public RecommendationEngine(IChampionRepository champions, ItemCatalog catalog)
    {
        _champions = champions;
        _profiles = new ChampionProfileRepository(champions);
        var buildPathEvaluator = new BuildPathEvaluator(catalog);
        var buildFamilyResolver = new BuildFamilyResolver(catalog);
        _threatAnalyzer = new ThreatAnalyzer(_profiles, catalog);
        // The field initializer assigns _classifier before this constructor body runs, so
        // ItemReasoner receives the same non-null instance that Recommend uses.
        _reasoner = new ItemReasoner(catalog, _classifier, buildPathEvaluator, buildFamilyResolver, new SequenceValidator());
    }

    private readonly IChampionRepository _champions;
    private readonly ChampionProfileRepository _profiles;
    private readonly ThreatAnalyzer _threatAnalyzer;
    private readonly ItemReasoner _reasoner;
    private readonly ChampionClassifier _classifier = new();
    private readonly ProblemDetector _problemDetector = new();
    private readonly RecommendationDebugWriter _debugWriter = new();

    public RecommendationDiagnostics? LastDiagnostics { get; private set; }

    public (ThreatAnalysis Threats, IReadOnlyList<ItemRecommendation> Recommendations) Recommend(
        string localChampionName,
        string localPosition,
        IReadOnlyList<OwnedItem> localItems,
        IReadOnlyList<EnemyContext> enemies,
        double gameTime,
        double? localGold,
        int limit = 3)
    {
        var localChampion = _champions.GetChampionByName(localChampionName);
        // Threats are analyzed before the champion lookup, so they are still returned when the
        // name is unknown; in that case the list of recommendations is empty and LastDiagnostics
        // is cleared.
        var threats = _threatAnalyzer.Analyze(enemies);

        if (localChampion is null)
        {
            LastDiagnostics = null;
            return (threats, Array.Empty<ItemRecommendation>());
        }

        var localProfile = _profiles.GetByName(localChampion.Name);
        var archetype = _classifier.Classify(localChampion, localPosition);
        var problems = _problemDetector.Detect(threats);
        var context = new LocalPlayerContext(localChampion.Name, localPosition, localItems);
        var recommendations = _reasoner.Recommend(context, localProfile, archetype, threats, problems, gameTime, localGold, limit);

        // LastDiagnostics reflects only the most recent call, copied from the reasoner right after
        // its Recommend returns.
        LastDiagnostics = _reasoner.LastDiagnostics;
        _debugWriter.Write(LastDiagnostics);

        return (threats, recommendations);
    }
}
