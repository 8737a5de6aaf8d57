/*
 * Names the next ability to level, whether it can be taken now, unspent points, the max order and
 * the reason.
 */
namespace GalriVo.Core.Advisor;

public sealed record SkillRecommendation(
    string ChampionName,
    string NextKey,
    string NextName,
    bool AvailableNow,
    int UnspentPoints,
    (string First, string Second, string Third) MaxOrder,
    string Reason,
    string PlanNote = "")
{
    public string MaxOrderText => $"{MaxOrder.First} > {MaxOrder.Second} > {MaxOrder.Third}";
}
