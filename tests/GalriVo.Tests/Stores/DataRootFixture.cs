using GalriVo.Core;
using GalriVo.Tests.Data;

namespace GalriVo.Tests.Stores;

/// <summary>
/// Points GALRIVO_DATA_ROOT at a fresh temp folder for each test. Tests that move the data folder
/// share the "AppPaths" collection, which runs alone, with its own Data Dragon stand-in and database.
/// </summary>
[CollectionDefinition("AppPaths", DisableParallelization = true)]
public sealed class AppPathsCollection : ICollectionFixture<DataDragonFixture>;

public abstract class DataRootTest : IDisposable
{
    private readonly string _parent = Path.Combine(Path.GetTempPath(), "galrivo-" + Guid.NewGuid().ToString("N"));

    protected DataRootTest() =>
        Environment.SetEnvironmentVariable("GALRIVO_DATA_ROOT", Path.Combine(_parent, Product.Name));

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GALRIVO_DATA_ROOT", null);
        if (Directory.Exists(_parent)) Directory.Delete(_parent, recursive: true);
    }
}
