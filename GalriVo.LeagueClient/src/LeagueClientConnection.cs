namespace GalriVo.LeagueClient;

/// <summary>
/// What the League client's lockfile tells about its local API: the port on 127.0.0.1, the
/// password for Basic auth as user "riot", and the protocol (https).
/// </summary>
public sealed record LeagueClientConnection(int Port, string Password, string Protocol = "https");
