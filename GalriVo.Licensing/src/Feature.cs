namespace GalriVo.Licensing;

/// <summary>Features the FeatureGate opens or closes. AutoUpdate and BasicOverlay stay free after the trial.</summary>
public enum Feature
{
    AutoUpdate,
    BasicOverlay,
    EnhancedAdvice,
    DecisionEngine,
    LiveMacro,
    MatchupData,
    AramProduct,
    ItemsOverlay,
    ChampSelectOverlay,
    OverlayPositioning
}
