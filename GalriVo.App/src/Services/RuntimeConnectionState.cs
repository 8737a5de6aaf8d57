namespace GalriVo.App.Services;

/// <summary>Where the League-client connection stands, shown as the runtime state text.</summary>
public enum RuntimeConnectionState
{
    Offline,
    Connecting,
    Online,
    Recovering
}
