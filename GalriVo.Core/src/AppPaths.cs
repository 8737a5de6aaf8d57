namespace GalriVo.Core;

/// <summary>
/// The per-user data folder (settings, stores, database, licence, logs). The environment
/// variable GALRIVO_DATA_ROOT moves it, so tests and trial runs never touch a real profile.
/// </summary>
public static class AppPaths
{
    public static string DataRoot =>
        Environment.GetEnvironmentVariable("GALRIVO_DATA_ROOT") is { Length: > 0 } root
            ? root
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Product.Name);

    /// <summary>The folder the product used under its former name, beside DataRoot.</summary>
    public static string LegacyDataRoot =>
        Path.Combine(Path.GetDirectoryName(Path.GetFullPath(DataRoot)) ?? DataRoot, Product.LegacyName);

    public static string In(params string[] parts) => Path.Combine([DataRoot, .. parts]);

    /// <summary>
    /// Moves the files of the former data folder into DataRoot (files already in DataRoot win)
    /// and removes the old folder. True when anything was moved.
    /// </summary>
    public static bool MigrateLegacyDataFolder()
    {
        var legacy = LegacyDataRoot;
        if (!Directory.Exists(legacy) || Path.GetFullPath(legacy) == Path.GetFullPath(DataRoot))
        {
            return false;
        }

        var moved = false;
        foreach (var source in Directory.EnumerateFiles(legacy, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(DataRoot, Path.GetRelativePath(legacy, source));
            if (File.Exists(target))
            {
                continue;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Move(source, target);
            moved = true;
        }

        Directory.Delete(legacy, recursive: true);
        return moved;
    }
}
