/*
 * Runs LeagueClientDiscovery, LeagueClient, ChampSelect and LiveClient against the local
 * game-client stub, which serves a JSON scenario and writes the lockfile at the path each test
 * sets in the lockfile variable. Tests cover the gameflow phase, champ select, owned champions,
 * mastery and live game data, and how failures and cancellation come out.
 */
using System.Net;
using System.Net.Sockets;
using GalriVo.LeagueClient;
using GalriVo.Stubs;
using Client = GalriVo.LeagueClient.LeagueClient;

namespace GalriVo.Tests.LeagueClient;

/// <summary>
/// The League client classes against the game-client stand-in. The stand-in holds the fixed Live
/// Client Data port 2999 and the lockfile variable is process-wide, so these tests never run in
/// parallel with each other.
/// </summary>
[Collection("GameClientStub")]
public sealed class LeagueClientTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("galrivo-lc-").FullName;
    private string Lockfile => Path.Combine(_folder, "lockfile");

    /// <summary>
    /// Set per test instance, before any stub starts, so discovery reads this test's lockfile.
    /// </summary>
    public LeagueClientTests() => Environment.SetEnvironmentVariable(LeagueClientDiscovery.LockfileVariable, Lockfile);

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private Task<GameClientStub> StartAsync(string? scenarioJson = null)
    {
        // The scenario shipped in the output folder is the default; a test's own JSON is written
        // to its folder instead.
        var scenario = Path.Combine(AppContext.BaseDirectory, "scenario.json");
        if (scenarioJson is not null)
        {
            scenario = Path.Combine(_folder, "scenario.json");
            File.WriteAllText(scenario, scenarioJson);
        }

        return GameClientStub.StartAsync(scenario, Lockfile);
    }

    /// <summary>
    /// Only valid once a stub has written the lockfile, since Find returns null otherwise.
    /// </summary>
    private static Client Connect() => new(LeagueClientDiscovery.Find()!);

    [Fact]
    public async Task ClientIsFoundFromTheLockfileAndThePhaseIsRead()
    {
        await using var stub = await StartAsync();

        var connection = LeagueClientDiscovery.Find();

        Assert.Equal(stub.Port, connection?.Port);
        using var client = new Client(connection!);
        Assert.Equal("ChampSelect", await client.GetGameflowPhaseAsync());
    }

    [Fact]
    public async Task ChampSelectSessionOwnedChampionsAndMasteryFeedTheDraft()
    {
        await using var stub = await StartAsync();
        using var client = Connect();

        var data = ChampSelect.Parse((await client.GetChampSelectSessionAsync())!.Value);

        // Cells 0 and 1 are allies, the single enemy is 238, and the local cell 1 is acting on
        // champion 103.
        Assert.Equal([0, 1], data.Allies.Select(p => p.CellId));
        Assert.Equal(238, Assert.Single(data.Enemies).ChampionId);
        Assert.Equal([157, 11], data.BannedChampionIds);
        Assert.Equal(("BAN_PICK", 27500), (data.TimerPhase, data.TimeLeftMs));
        Assert.Equal(1, data.LocalPlayerCellId);
        Assert.Equal(103, data.LocalActionChampionId);
        // Sorted before comparing, so the order of the owned ids does not matter.
        Assert.Equal([86, 103], (await client.GetOwnedChampionIdsAsync()).Order());
        Assert.Equal(51234, (await client.GetChampionMasteryPointsAsync())[103]);
    }

    [Fact]
    public async Task LiveDataIsReadUntilTheGameCloses()
    {
        using var live = new LiveClient();
        // The stub lives only inside this block, so the last call runs after it has closed.
        await using (await StartAsync())
        {
            var game = await live.GetAllGameDataAsync();

            Assert.Equal((600.0, "CLASSIC", 6, 500.5), (game.GameTime, game.GameMode, game.LocalLevel, game.LocalGold));
            Assert.Equal(["Ahri", "Zed"], game.Players.Select(p => p.ChampionName));
            var local = game.LocalPlayer()!;
            Assert.Equal("Ahri", local.ChampionName);
            Assert.Equal((1, 0, 2, 70), (local.Score.Kills, local.Score.Deaths, local.Score.Assists, local.Score.CreepScore));
            Assert.Equal(1056, Assert.Single(local.Items).ItemId);
            Assert.Equal(3, game.Ability("q")!.Level);
            Assert.Equal("Spirit Rush", game.Ability("R")!.Name);
            // A player with no position reads as UNKNOWN.
            Assert.Equal("UNKNOWN", game.Players[1].Position);
            // An already cancelled token surfaces as cancellation, not as a client error.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => live.GetAllGameDataAsync(new CancellationToken(true)));
        }

        // With the game closed the live endpoint cannot be reached and
        // LiveClientUnavailableException is raised.
        await Assert.ThrowsAsync<LiveClientUnavailableException>(() => live.GetAllGameDataAsync());
    }

    [Fact]
    public async Task FailuresComeOutAsLeagueClientExceptionAndCancellationStays()
    {
        // The scenario serves HTML for the game version; champ select, absent from it, reads as
        // null.
        await using var stub = await StartAsync("""{ "/lol-patch/v1/game-version": { "$text": "<html>busy</html>" } }""");
        using var client = Connect();

        Assert.Null(await client.GetChampSelectSessionAsync());
        await Assert.ThrowsAsync<LeagueClientException>(() => client.GetClientVersionAsync());
        using (var wrongPassword = new Client(new LeagueClientConnection(stub.Port, "wrong")))
        {
            await Assert.ThrowsAsync<LeagueClientException>(() => wrongPassword.GetGameflowPhaseAsync());
        }

        // A port freed just before use refuses the connection, which is also wrapped in
        // LeagueClientException.
        using (var refused = new Client(new LeagueClientConnection(FreePort(), "x")))
        {
            await Assert.ThrowsAsync<LeagueClientException>(() => refused.GetCurrentSummonerAsync());
        }

        // Cancellation is not wrapped: the cancelled token gives OperationCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => client.GetGameflowPhaseAsync(new CancellationToken(true)));
    }

    /// <summary>
    /// A missing file, empty content, a non-numeric port and a line with only four fields all give
    /// null.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("LeagueClient:100:notaport:secret:https")]
    [InlineData("LeagueClient:100:5000:secret")]
    public void MissingOrMalformedLockfileGivesNull(string? content)
    {
        if (content is not null)
        {
            File.WriteAllText(Lockfile, content);
        }

        Assert.Null(LeagueClientDiscovery.Find());
    }

    /// <summary>
    /// Port 0 lets the system pick a free port; disposing the listener leaves it closed.
    /// </summary>
    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
