/*
 * Carries a chosen mastery preset: its id, title, point split, focus items and note.
 */
using System.Collections.Generic;

namespace GalriVo.Core.Advisor;

public sealed record MasteryRecommendation(
    string PresetId,
    string Title,
    string Distribution,
    int OffensePoints,
    int DefensePoints,
    int UtilityPoints,
    IReadOnlyList<string> Focus,
    string Note);
