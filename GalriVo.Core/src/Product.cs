namespace GalriVo.Core;

/// <summary>Numele și datele produsului.</summary>
public static class Product
{
    /// <summary>
    /// Const values are copied into callers at build time. Changing them needs dependent assemblies
    /// rebuilt.
    /// </summary>
    public const string Name = "GalriVo";

    /// <summary>Nume vechi, păstrat doar ca compatibilitate
    /// pentru configurații și documentație predecesoare.</summary>
    public const string LegacyName = "LoLCoach";

    public const string Website = "https://advisor-app.example";
}
