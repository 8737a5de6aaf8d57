namespace GalriVo.LeagueClient;

/// <summary>
/// A Live Client Data API failure while a match may be running (timeout, invalid JSON). Callers
/// log it and retry, keeping the match state.
/// </summary>
public class LiveClientException(string message, Exception? inner = null)
    : Exception(message, inner);

/// <summary>
/// The Live Client Data API is not reachable or answers with a non-success status: no active match.
/// </summary>
public sealed class LiveClientUnavailableException(string message)
    : LiveClientException(message);
