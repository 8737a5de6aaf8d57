using System.Globalization;
using GalriVo.Core.Localization;

namespace GalriVo.Tests.StringsCatalog;

public class StringsTests
{
    [Fact]
    public void CatalogFormatsArgumentsFallsBackToEnglishAndReturnsUnknownKeys()
    {
        var language = Strings.CurrentLanguage;
        var culture = CultureInfo.CurrentCulture;
        var uiCulture = CultureInfo.CurrentUICulture;
        try
        {
            Strings.SetLanguage("en");
            var english = Strings.T("licenseManager.freeActive");
            Assert.NotEqual("licenseManager.freeActive", english);
            Assert.False(string.IsNullOrWhiteSpace(english));

            var formatted = Strings.T("macroCoach.enemyJunglerDead.reason", "Lee Sin", 42);
            Assert.Contains("Lee Sin", formatted);
            Assert.Contains("42", formatted);
            Assert.DoesNotContain("{", formatted);

            // The catalog holds English only, so German falls back to it.
            Strings.SetLanguage("de");
            Assert.Equal(english, Strings.T("licenseManager.freeActive"));

            Assert.Equal("no.such.key", Strings.T("no.such.key"));
            Assert.Equal("no.such.key", Strings.T("no.such.key", 1, 2));
        }
        finally
        {
            Strings.SetLanguage(language);
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = uiCulture;
        }
    }
}
