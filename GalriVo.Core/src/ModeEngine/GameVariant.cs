namespace GalriVo.Core.ModeEngine;

/// <summary>Familia de build după joc.</summary>
public enum GameVariant
{
    Modern,
    LeagueClassic,
    /// <summary>
    /// Unknown is last, not zero. default(GameVariant) is Modern.
    /// </summary>
    Unknown
}
