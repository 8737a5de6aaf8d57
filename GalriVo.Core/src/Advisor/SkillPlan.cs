/*
 * Holds a champion's planned ability max order and opening sequence for a role, rendered like "Q >
 * E > W".
 */
using System.Collections.Generic;

namespace GalriVo.Core.Advisor;

public sealed record SkillPlan(
    string ChampionName,
    string Role,
    (string First, string Second, string Third) Priority,
    IReadOnlyList<string> Opening,
    string Note = "")
{
    public string MaxOrderText => $"{Priority.First} > {Priority.Second} > {Priority.Third}";
}
