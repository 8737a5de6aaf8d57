/*
 * Drives LicenseManager, its two JSON stores, the Lemon Squeezy provider and FeatureGate through
 * the free trial, server refusals, outages and damaged files. Each manager is built from a config
 * file, a licence file and a trial file in one temporary folder, and building a new manager over
 * the same files stands for a program restart. Server tests point the provider at a local stub
 * that refuses, or at a loopback port where nothing listens.
 */
using System.Net;
using System.Net.Sockets;
using GalriVo.Licensing;
using GalriVo.Stubs;

namespace GalriVo.Tests.Licensing;

/// <summary>
/// Every test stays behind the licence: the Free plan and its trial. LicenseManager is built as the
/// program builds it (config file, licence store, trial store), with each on a test path.
/// </summary>
public sealed class LicensingTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("galrivo-lic-").FullName;

    private string LicensePath => Path.Combine(_dir, "license.json");
    private string TrialPath => Path.Combine(_dir, "trial.json");

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private LicensingConfig Config(string json)
    {
        var path = Path.Combine(_dir, "config.json");
        File.WriteAllText(path, json);
        return LicensingConfig.Load(path);
    }

    private LicenseManager Manager(string configJson = "{}") =>
        new(Config(configJson), new LicenseStore(LicensePath), new TrialUsageStore(TrialPath));

    /// <summary>
    /// Triple-dollar raw interpolation keeps single and double braces literal, so only the base
    /// address is filled in; with store, product and variant ids set, the config reports ready.
    /// </summary>
    private static string ServerConfig(string baseUrl) =>
        $$$"""{"provider":"lemonsqueezy","lemon_squeezy":{"store_id":1,"product_id":2,"variant_ids":[3],"api_base_url":"{{{baseUrl}}}"}}""";

    /// <summary>A loopback address where nothing listens.</summary>
    private static string ClosedPortUrl()
    {
        // Stopping the listener leaves the system-assigned port closed, so a connection is refused
        // and counts as an outage.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}/";
    }

    /// <summary>A record that was once sold and has expired, so it never counts as Pro.</summary>
    private void StoreExpiredRecord() => new LicenseStore(LicensePath).Save(new LicenseRecord
    {
        LicenseKey = "OLDK-0000-0000-0001",
        InstanceId = "inst-1",
        Provider = "lemonsqueezy",
        Status = "active",
        ExpiresAt = DateTimeOffset.UtcNow.AddDays(-1),
        GraceUntil = DateTimeOffset.UtcNow.AddDays(5),
    });

    [Fact]
    public void FirstStart_IsFreeWithTheFullTrial()
    {
        // With no files yet the trial holds 3 games and gated features such as LiveMacro are open.
        var snapshot = Manager().Snapshot;

        Assert.Equal((LicensePlan.Free, LicenseState.Free, false), (snapshot.Plan, snapshot.State, snapshot.IsPro));
        Assert.Equal(3, snapshot.TrialGamesRemaining);
        Assert.True(new FeatureGate(snapshot).Allows(Feature.LiveMacro));
    }

    [Fact]
    public async Task KeyRefusedByServer_LeavesFreeInvalidAndTheStoredRecord()
    {
        await using var server = await LicenseServerStub.StartAsync();
        StoreExpiredRecord();
        var before = File.ReadAllText(LicensePath);
        var manager = Manager(ServerConfig(server.Urls.First() + "/"));

        // The refused activation reports Invalid but does not overwrite the stored file; a new
        // manager still reads that old record as Expired.
        var snapshot = await manager.ActivateAsync("ABCD-1234-EFGH-5678");

        Assert.Equal((LicensePlan.Free, LicenseState.Invalid, false), (snapshot.Plan, snapshot.State, snapshot.IsPro));
        Assert.Equal(before, File.ReadAllText(LicensePath));
        Assert.Equal(LicenseState.Expired, Manager(ServerConfig(server.Urls.First() + "/")).Snapshot.State);
    }

    [Fact]
    public async Task GamesPlayed_AreCountedAndKept_GateClosesAfterTheLimitAndOpensWhenTheWindowPasses()
    {
        var manager = Manager();
        for (var i = 0; i < 3; i++)
        {
            await manager.RecordGamePlayedAsync();
        }

        var restarted = Manager().Snapshot;
        Assert.Equal((3, 0, true), (restarted.TrialGamesPlayed, restarted.TrialGamesRemaining, restarted.TrialExhausted));
        var gate = new FeatureGate(restarted);
        // Once the trial is used up only AutoUpdate and BasicOverlay stay allowed, and every other
        // Feature value is checked to be closed.
        Assert.All(Enum.GetValues<Feature>(),
            feature => Assert.Equal(feature is Feature.AutoUpdate or Feature.BasicOverlay, gate.Allows(feature)));

        // A stored time a minute in the past is treated as a window that has passed: the gate
        // reopens with 3 games left and the next game counts as the first.
        new TrialUsageStore(TrialPath).Save(new TrialUsage(3, DateTimeOffset.UtcNow.AddMinutes(-1)));
        var later = Manager();
        Assert.True(new FeatureGate(later.Snapshot).Allows(Feature.ItemsOverlay));
        Assert.Equal(3, later.Snapshot.TrialGamesRemaining);
        Assert.Equal(1, (await later.RecordGamePlayedAsync()).TrialGamesPlayed);
    }

    [Fact]
    public async Task Deactivation_RemovesTheLocalRecordEvenWhenTheServerRefuses()
    {
        await using var server = await LicenseServerStub.StartAsync();
        StoreExpiredRecord();
        var manager = Manager(ServerConfig(server.Urls.First() + "/"));

        // The stub refuses the deactivation, yet the licence file is deleted and both this manager
        // and a new one report Free.
        var snapshot = await manager.DeactivateAsync();

        Assert.Equal(LicenseState.Free, snapshot.State);
        Assert.False(File.Exists(LicensePath));
        Assert.Equal(LicenseState.Free, Manager().Snapshot.State);
    }

    [Fact]
    public async Task Stores_SurviveARestartACorruptFileAndAnUnwritableFolder()
    {
        var record = new LicenseRecord
        {
            LicenseKey = "KEY", InstanceId = "i", Provider = "lemonsqueezy", Status = "expired",
            CustomerEmail = "c@example.com", ExpiresAt = DateTimeOffset.UtcNow.AddDays(-2), LastCheckedAt = DateTimeOffset.UtcNow,
        };
        new LicenseStore(LicensePath).Save(record);
        // Assert.Equivalent compares member by member, so the reloaded record must carry every
        // saved field, dates included.
        Assert.Equivalent(record, new LicenseStore(LicensePath).Load());

        // Truncated JSON in both files reads as no licence and no games played.
        File.WriteAllText(LicensePath, "{\"license_key\":");
        File.WriteAllText(TrialPath, "[1,");
        var snapshot = Manager().Snapshot;
        Assert.Equal((LicenseState.Free, 3), (snapshot.State, snapshot.TrialGamesRemaining));

        // A games count that cannot be written is kept in memory and does not stop the live loop.
        var blocker = Path.Combine(_dir, "blocker");
        // A plain file used as a folder makes the trial path impossible to create, yet the count
        // still rises to 1 in memory.
        File.WriteAllText(blocker, "");
        var manager = new LicenseManager(Config("{}"), new LicenseStore(LicensePath), new TrialUsageStore(Path.Combine(blocker, "trial.json")));
        Assert.Equal(1, (await manager.RecordGamePlayedAsync()).TrialGamesPlayed);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task ExpiredRecord_StaysExpiredWhetherTheServerRefusesOrCannotBeReached(bool serverUp)
    {
        await using var server = await LicenseServerStub.StartAsync();
        StoreExpiredRecord();
        // Either way the provider cannot confirm the record, so the state taken from the stored
        // expiry date is kept.
        var manager = Manager(ServerConfig(serverUp ? server.Urls.First() + "/" : ClosedPortUrl()));
        Assert.Equal(LicenseState.Expired, manager.Snapshot.State);

        var snapshot = await manager.ValidateAsync(force: true);

        Assert.Equal((LicensePlan.Free, LicenseState.Expired, false), (snapshot.Plan, snapshot.State, snapshot.IsPro));
    }

    [Theory]
    [InlineData("server", true)]
    [InlineData("closed", false)]
    [InlineData("unconfigured", true)]
    public async Task Provider_RefusalIsDefinitiveAndAnOutageIsNot(string target, bool definitive)
    {
        await using var server = await LicenseServerStub.StartAsync();
        // A refusal from the stub and a config without Lemon Squeezy settings are definitive; a
        // closed port is an outage and is not.
        var config = target switch
        {
            "server" => Config(ServerConfig(server.Urls.First() + "/")),
            "closed" => Config(ServerConfig(ClosedPortUrl())),
            _ => Config("{}"),
        };
        var provider = new LemonSqueezyLicenseProvider(config, null);

        var error = await Assert.ThrowsAsync<LicenseProviderException>(
            () => provider.ValidateAsync(new LicenseRecord { LicenseKey = "ABCD-1234-EFGH-5678", InstanceId = "i" }));

        Assert.Equal(definitive, error.IsDefinitive);
    }

    /// <summary>
    /// A 14-character key keeps four characters at each end with eight dots between, a short key
    /// becomes eight dots with nothing shown, and null gives an empty string.
    /// </summary>
    [Theory]
    [InlineData("ABCD-1234-EFGH", "ABCD••••••••EFGH")]
    [InlineData(" SHORT ", "••••••••")]
    [InlineData(null, "")]
    public void MaskLicenseKey_ShowsOnlyTheEndsOfLongKeys(string? key, string masked) =>
        Assert.Equal(masked, LicenseManager.MaskLicenseKey(key));

    [Fact]
    public void ConfigLoading_FallsBackOnMissingMalformedOrMistypedValues()
    {
        // A missing file gives the defaults: provider test, 3 trial games, not ready and the
        // public API base.
        var missing = LicensingConfig.Load(Path.Combine(_dir, "none.json"));
        Assert.Equal(("test", 3, false, "https://api.lemonsqueezy.com/"),
            (missing.Provider, missing.TrialFreeGames, missing.LemonSqueezyReady, missing.ApiBaseUrl));
        // Truncated JSON also falls back to 3 games.
        Assert.Equal(3, Config("{\"trial_free_games\":").TrialFreeGames);

        // Wrong types are dropped per value: the number in test_keys is skipped and the string
        // trimmed and upper-cased, 2.5 games gives the default 3, a fractional store id gives null
        // and only the whole variant id 4 is kept.
        var mistyped = Config("""{"test_keys":[1," abc "],"trial_free_games":2.5,"lemon_squeezy":{"store_id":1.5,"variant_ids":[1.5,4]}}""");
        Assert.Equal(["ABC"], mistyped.TestKeys);
        Assert.Equal([4], mistyped.VariantIds);
        Assert.Equal((3, (int?)null), (mistyped.TrialFreeGames, mistyped.StoreId));

        // Complete Lemon Squeezy settings make the config ready and keep the configured API base
        // as given.
        var ready = Config(ServerConfig("http://127.0.0.1:1/"));
        Assert.Equal((true, "http://127.0.0.1:1/"), (ready.LemonSqueezyReady, ready.ApiBaseUrl));
    }
}
