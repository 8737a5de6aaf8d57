namespace GalriVo.Core.Draft;

/// <summary>A pool champion left out of the ranking, with the first rule it failed.</summary>
public sealed record DraftExclusion(string ChampionName, string Reason);

/// <summary>A ranked pick offered under a category such as safe, tempo or scaling.</summary>
public sealed record DraftAlternative(string Category, string ChampionName, double Score, string Reason);
