namespace GalriVo.Core.Draft;

/// <summary>Arhetipul general al echipei aliate. Reprezintă ce
/// stil de joc proiectează compoziția, nu nivelul de threat.
/// Acest arhetip descrie compoziția proprie, nu stilul individual al
/// fiecărui campion.</summary>
public enum CompositionArchetype
{
    /// <summary>
    /// Balanced is zero, so an unset CompositionArchetype reads as Balanced.
    /// </summary>
    Balanced,
    Engage,
    Dive,
    Poke,
    Pick,
    ProtectCarry,
    SplitPush,
    Scaling
}
