/*
 * Maps each game variant to a display label, with a generic fallback label for any other value.
 */
namespace GalriVo.Core.ModeEngine;

public static class GameVariantExtensions
{
    public static string DisplayName(this GameVariant variant) => variant switch
    {
        GameVariant.Modern => "League modern",
        GameVariant.LeagueClassic => "League Classic",
        _ => "Mod necunoscut"
    };
}
