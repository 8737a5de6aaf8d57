/*
 * Checks the Strings lookup: an English value, filled format arguments, a switch to Romanian and
 * back, and unknown keys returned as given. The language and both cultures are saved first and
 * restored in finally, so a failing assertion does not leave another language for later tests.
 */
using System.Globalization;
using GalriVo.Core.Localization;

namespace GalriVo.Tests.StringsCatalog;

/// <summary>Switching the process-wide language runs alone, so other tests read one language.</summary>
[CollectionDefinition("Language", DisableParallelization = true)]
public sealed class LanguageCollection;

[Collection("Language")]
public class StringsTests
{
    [Fact]
    public void CatalogFormatsArgumentsFollowsTheLanguageAndReturnsUnknownKeys()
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

            // The result must contain both arguments and no brace, which shows that every
            // placeholder was filled.
            var formatted = Strings.T("macroCoach.enemyJunglerDead.reason", "Lee Sin", 42);
            Assert.Contains("Lee Sin", formatted);
            Assert.Contains("42", formatted);
            Assert.DoesNotContain("{", formatted);

            Strings.SetLanguage("ro");
            Assert.Equal("Planul gratuit este activ.", Strings.T("licenseManager.freeActive"));
            Strings.SetLanguage("en");
            Assert.Equal(english, Strings.T("licenseManager.freeActive"));

            // An unknown key comes back unchanged even when arguments are given, rather than being
            // formatted or throwing.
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
