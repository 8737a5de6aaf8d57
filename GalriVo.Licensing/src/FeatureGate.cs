namespace GalriVo.Licensing;

/// <summary>Free core features remain usable after the trial; everything else needs Pro.</summary>
public sealed class FeatureGate
{
    private static readonly HashSet<Feature> FreeFeatures = new() { Feature.AutoUpdate, Feature.BasicOverlay };

    public FeatureGate(LicenseSnapshot snapshot)
    {
        Snapshot = snapshot;
    }

    public LicenseSnapshot Snapshot { get; private set; }

    public void Update(LicenseSnapshot snapshot)
    {
        Snapshot = snapshot;
    }

    public bool Allows(Feature feature)
    {
        // Pro, or a trial with games left, unlocks every feature. After the trial is used up, only
        // AutoUpdate and BasicOverlay remain.
        return Snapshot.IsPro || !Snapshot.TrialExhausted || FreeFeatures.Contains(feature);
    }
}
