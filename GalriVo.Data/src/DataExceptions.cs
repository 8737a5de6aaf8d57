namespace GalriVo.Data;

/// <summary>A Data Dragon download or its JSON failed (network, HTTP status or parse).</summary>
public sealed class DataUpdateException : Exception
{
    public DataUpdateException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>The local champion database could not be opened, read or written.</summary>
public sealed class DatabaseException : Exception
{
    public DatabaseException(string message, Exception? inner = null) : base(message, inner) { }
}
