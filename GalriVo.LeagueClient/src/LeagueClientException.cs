/*
 * Exception for client failures, carrying a message and an optional inner cause.
 */
namespace GalriVo.LeagueClient;

public sealed class LeagueClientException(string message, Exception? inner = null)
    : Exception(message, inner);
