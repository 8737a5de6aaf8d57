/*
 * Runs the patch notes service against pages served by StaticSiteStub from the
 * stubs/StaticSite/patchnotes folder. Each test points the service at the server through the
 * BaseUrlSetting environment variable and clears it in finally, so later tests do not inherit the
 * address. One test reads a buff, a nerf and an unchanged champion; the other covers the inputs
 * that must throw PatchNotesException.
 */
using GalriVo.Data;
using GalriVo.Stubs;

namespace GalriVo.Tests.Stores;

public sealed class PatchNotesTests
{
    /// <summary>
    /// Climbs parent folders from the test output folder until one holds
    /// stubs/StaticSite/patchnotes. If none does, GetDirectoryName returns null at the root and the
    /// next Path.Combine throws.
    /// </summary>
    private static string PatchNotesFolder()
    {
        var folder = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(folder, "stubs", "StaticSite", "patchnotes"))) folder = Path.GetDirectoryName(folder)!;
        return Path.Combine(folder, "stubs", "StaticSite", "patchnotes");
    }

    [Fact]
    public async Task ExplainsAChampionFromTheOfficialPatchNotesPage()
    {
        await using var site = await StaticSiteStub.StartAsync(PatchNotesFolder());
        Environment.SetEnvironmentVariable(RiotPatchNotesService.BaseUrlSetting, site.Urls.First());
        try
        {
            var service = new RiotPatchNotesService();

            // The test asks for patch "15.3", a lower-case name and "en". The result reports patch
            // "25.3", the name "Ahri" and locale "en-us", so the service maps the version, the
            // casing and the language before it reads the page.
            var ahri = await service.ExplainAsync("15.3", "ahri", "en");
            Assert.True(ahri.Changed);
            Assert.Equal(("25.3", "Ahri", "en-us", false), (ahri.Patch, ahri.ChampionName, ahri.Locale, ahri.FromCache));
            Assert.EndsWith("/en-us/news/game-updates/patch-25-3-notes/", ahri.SourceUrl);
            Assert.Equal("Ahri's burst fell behind other mages, so her orb hits harder.", ahri.RiotContext);
            // Each change keeps its section, the raw before ⇒ after line and a direction; both
            // Ahri changes are buffs.
            Assert.Equal(
                [("Q - Orb of Deception", "Magic Damage: 40/65/90/115/140 ⇒ 45/70/95/120/145", "buff"), ("Q - Orb of Deception", "Cooldown: 7 ⇒ 6.5 seconds", "buff")],
                ahri.Changes.Select(change => (change.Section, change.Technical, change.Direction)));

            var zed = await service.ExplainAsync("15.3", "Zed", "en");
            Assert.Equal(["nerf"], zed.Changes.Select(change => change.Direction));

            // Jinx has no entry on the page, so Changed is false and the list is empty. FromCache
            // is true because the earlier calls already fetched the 25.3 page.
            var jinx = await service.ExplainAsync("15.3", "Jinx", "en");
            Assert.False(jinx.Changed);
            Assert.Empty(jinx.Changes);
            Assert.True(jinx.FromCache);
            Assert.Equal("25.3", jinx.Patch);
        }
        finally
        {
            Environment.SetEnvironmentVariable(RiotPatchNotesService.BaseUrlSetting, null);
        }
    }

    [Fact]
    public async Task APatchWithoutANotesPageOrWithoutAPatchNumberFails()
    {
        await using var site = await StaticSiteStub.StartAsync(PatchNotesFolder());
        Environment.SetEnvironmentVariable(RiotPatchNotesService.BaseUrlSetting, site.Urls.First());
        try
        {
            var service = new RiotPatchNotesService();
            // These are a patch with no notes page, a language the pages do not cover, and a
            // version with no patch number.
            await Assert.ThrowsAsync<PatchNotesException>(() => service.ExplainAsync("14.1", "Ahri", "en"));
            await Assert.ThrowsAsync<PatchNotesException>(() => service.ExplainAsync("15.3", "Ahri", "de"));
            await Assert.ThrowsAsync<PatchNotesException>(() => service.ExplainAsync("unknown", "Ahri", "en"));
        }
        finally
        {
            Environment.SetEnvironmentVariable(RiotPatchNotesService.BaseUrlSetting, null);
        }
    }
}
