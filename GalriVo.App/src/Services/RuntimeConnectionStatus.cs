/*
 * Immutable value-equal record bundling a connection state, two display strings and a retry flag.
 */
namespace GalriVo.App.Services;

public sealed record RuntimeConnectionStatus(RuntimeConnectionState State, string Headline, string Detail, bool CanRetry);
