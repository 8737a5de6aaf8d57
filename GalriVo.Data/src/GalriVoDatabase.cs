using GalriVo.Core;
using GalriVo.Core.Models;
using Microsoft.Data.Sqlite;

namespace GalriVo.Data;

/// <summary>
/// The champion roster in a SQLite file under the per-user data folder (or a given path).
/// A new roster replaces the old one in a single transaction, so a failed write keeps the
/// earlier roster.
/// </summary>
public sealed class GalriVoDatabase : IChampionRepository
{
    /// <summary>
    /// This order must match the reader indexes in Query and the VALUES list in ReplaceChampions.
    /// </summary>
    private const string Columns =
        "champion_id, internal_name, name, title, description, partype, tags, attack, defense, magic, difficulty, image_filename, data_dragon_version";

    private readonly string _path;
    private readonly string _connectionString;

    public GalriVoDatabase(string? path = null)
    {
        _path = path ?? AppPaths.In("galrivo.db");
        // Pooling is off, so disposing the connection in Run closes the database file each time.
        _connectionString = new SqliteConnectionStringBuilder { DataSource = _path, Pooling = false }.ToString();
    }

    public void Initialize() => Run(connection =>
    {
        // IF NOT EXISTS makes Initialize repeatable. It never alters a table that already exists.
        Execute(connection, null, $"""
            CREATE TABLE IF NOT EXISTS champions (
                champion_id INTEGER PRIMARY KEY, internal_name TEXT NOT NULL, name TEXT NOT NULL,
                title TEXT NOT NULL, description TEXT NOT NULL, partype TEXT NOT NULL, tags TEXT NOT NULL,
                attack INTEGER NOT NULL, defense INTEGER NOT NULL, magic INTEGER NOT NULL,
                difficulty INTEGER NOT NULL, image_filename TEXT NOT NULL, data_dragon_version TEXT NOT NULL)
            """);
        // Run needs a result, so actions with nothing to return give 0.
        return 0;
    }, createFolder: true);

    public int CountChampions() => Run(connection =>
    {
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM champions";
        return Convert.ToInt32(command.ExecuteScalar());
    });

    /// <summary>Replaces the whole roster with the given champions in one transaction.</summary>
    public void ReplaceChampions(IReadOnlyList<RiotChampion> champions) => Run(connection =>
    {
        using var transaction = connection.BeginTransaction();
        // DELETE and every INSERT share one transaction. If an insert fails, for example on a
        // duplicate champion_id, Commit is never reached and disposing the transaction rolls back,
        // keeping the old roster.
        Execute(connection, transaction, "DELETE FROM champions");
        using var insert = connection.CreateCommand();
        insert.Transaction = transaction;
        insert.CommandText = $"INSERT INTO champions ({Columns}) VALUES ($id, $internal, $name, $title, $description, $partype, $tags, $attack, $defense, $magic, $difficulty, $image, $version)";
        foreach (var champion in champions)
        {
            // One command is reused for every row, so its parameters are cleared first.
            insert.Parameters.Clear();
            insert.Parameters.AddWithValue("$id", champion.ChampionId);
            insert.Parameters.AddWithValue("$internal", champion.InternalName);
            insert.Parameters.AddWithValue("$name", champion.Name);
            insert.Parameters.AddWithValue("$title", champion.Title);
            insert.Parameters.AddWithValue("$description", champion.Description);
            insert.Parameters.AddWithValue("$partype", champion.Partype);
            // Query splits this text on commas and drops empty entries, so an empty tag list comes
            // back as an empty list.
            insert.Parameters.AddWithValue("$tags", string.Join(',', champion.Tags));
            insert.Parameters.AddWithValue("$attack", champion.Attack);
            insert.Parameters.AddWithValue("$defense", champion.Defense);
            insert.Parameters.AddWithValue("$magic", champion.Magic);
            insert.Parameters.AddWithValue("$difficulty", champion.Difficulty);
            insert.Parameters.AddWithValue("$image", champion.ImageFilename);
            insert.Parameters.AddWithValue("$version", champion.DataDragonVersion);
            insert.ExecuteNonQuery();
        }
        transaction.Commit();
        return 0;
    });

    /// <summary>
    /// champion_id is the primary key, so at most one row matches.
    /// </summary>
    public RiotChampion? GetChampion(int championId) =>
        Query("WHERE champion_id = $key", championId).FirstOrDefault();

    /// <summary>Matches the display name or the internal name, ignoring case.</summary>
    public RiotChampion? GetChampionByName(string name) =>
        Query("WHERE name = $key COLLATE NOCASE OR internal_name = $key COLLATE NOCASE", name).FirstOrDefault();

    /// <summary>
    /// A null key means no $key parameter is bound; only clauses without $key may pass it.
    /// </summary>
    public IReadOnlyList<RiotChampion> GetAllChampions() => Query("ORDER BY name", null);

    private List<RiotChampion> Query(string clause, object? key) => Run(connection =>
    {
        using var command = connection.CreateCommand();
        command.CommandText = $"SELECT {Columns} FROM champions {clause}";
        if (key is not null)
        {
            command.Parameters.AddWithValue("$key", key);
        }

        var champions = new List<RiotChampion>();
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            champions.Add(new RiotChampion(
                reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(3),
                reader.GetString(4), reader.GetString(5),
                reader.GetString(6).Split(',', StringSplitOptions.RemoveEmptyEntries),
                reader.GetInt32(7), reader.GetInt32(8), reader.GetInt32(9), reader.GetInt32(10),
                reader.GetString(11), reader.GetString(12)));
        }
        return champions;
    });

    private static void Execute(SqliteConnection connection, SqliteTransaction? transaction, string sql)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    private T Run<T>(Func<SqliteConnection, T> work, bool createFolder = false)
    {
        try
        {
            // Only Initialize creates the folder. Other calls expect the folder to exist already.
            if (createFolder && Path.GetDirectoryName(Path.GetFullPath(_path)) is { } folder)
            {
                Directory.CreateDirectory(folder);
            }

            using var connection = new SqliteConnection(_connectionString);
            connection.Open();
            return work(connection);
        }
        catch (SqliteException ex)
        {
            // Only SqliteException is wrapped, with the file path added; other exceptions pass
            // through unchanged.
            throw new DatabaseException($"Champion database {_path}: {ex.Message}", ex);
        }
    }
}
