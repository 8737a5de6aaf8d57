/*
 * Contract for looking up champion data by numeric id, by name, or all at once.
 */
namespace GalriVo.Core;

public interface IChampionRepository
{
    Models.RiotChampion? GetChampion(int championId);
    Models.RiotChampion? GetChampionByName(string name);
    IReadOnlyList<Models.RiotChampion> GetAllChampions();
}
