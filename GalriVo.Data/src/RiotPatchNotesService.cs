using System.Collections.Concurrent;
using System.Net;
using System.Text.RegularExpressions;
using GalriVo.Core.Draft;
using GalriVo.Core.Localization;

namespace GalriVo.Data;

/// <summary>No patch-notes page could be found or read for the patch.</summary>
public sealed class PatchNotesException(string message) : Exception(message);

/// <summary>
/// Explains a champion's changes from the official patch notes. The page for each public patch
/// candidate is fetched in the language's locale, each champion section (an h3 "change-title",
/// its blockquote context, h4 ability titles and li changes) becomes a PatchEntry, and the entries
/// are kept per patch and locale for the process's lifetime. The setting GALRIVO_PATCH_NOTES_URL
/// replaces the official site's address.
/// </summary>
public sealed class RiotPatchNotesService
{
    public const string BaseUrlSetting = "GALRIVO_PATCH_NOTES_URL";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    private readonly Uri _baseUri = new(
        Environment.GetEnvironmentVariable(BaseUrlSetting) is { Length: > 0 } value
            ? value.TrimEnd('/') + "/"
            : "https://www.leagueoflegends.com/");

    private readonly ConcurrentDictionary<string, (string Patch, string Url, IReadOnlyList<PatchEntry> Entries)> _pages = new();

    public async Task<PatchExplanation> ExplainAsync(
        string patch,
        string championName,
        string language,
        CancellationToken ct = default)
    {
        var locale = language.Trim().ToLowerInvariant() switch
        {
            "ro" => "ro-ro",
            "fr" => "fr-fr",
            "de" => "de-de",
            _ => "en-us"
        };
        var key = PatchMetaSnapshot.PatchKey(patch) + "|" + locale;
        if (_pages.TryGetValue(key, out var cached))
        {
            return PatchExplanationBuilder.Build(cached.Patch, championName, cached.Entries, cached.Url, locale, fromCache: true);
        }

        foreach (var candidate in PatchExplanationBuilder.PublicPatchCandidates(patch))
        {
            var url = new Uri(_baseUri, $"{locale}/news/game-updates/patch-{candidate.Replace('.', '-')}-notes/").AbsoluteUri;
            using var response = await Http.GetAsync(url, ct);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                continue;
            }

            response.EnsureSuccessStatusCode();
            var entries = Parse(await response.Content.ReadAsStringAsync(ct));
            // A page without champion sections is not a patch-notes page in the expected shape.
            if (entries.Count > 0)
            {
                _pages[key] = (candidate, url, entries);
                return PatchExplanationBuilder.Build(candidate, championName, entries, url, locale);
            }
        }

        throw new PatchNotesException(Strings.T("patch.notesUnavailable", patch));
    }

    private static List<PatchEntry> Parse(string html)
    {
        List<PatchEntry> entries = [];
        var titles = Regex.Matches(html, @"<h3[^>]*class=""[^""]*change-title[^""]*""[^>]*>(.*?)</h3>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        for (var index = 0; index < titles.Count; index++)
        {
            var start = titles[index].Index + titles[index].Length;
            var body = html[start..(index + 1 < titles.Count ? titles[index + 1].Index : html.Length)];
            // A section ends at the next h2 heading (the next part of the notes) too.
            var heading = body.IndexOf("<h2", StringComparison.OrdinalIgnoreCase);
            body = heading >= 0 ? body[..heading] : body;

            var context = Regex.Match(body, @"<blockquote[^>]*>(.*?)</blockquote>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            List<(string Section, string Text)> changes = [];
            var section = "";
            foreach (Match part in Regex.Matches(body, @"<h4[^>]*>(.*?)</h4>|<li[^>]*>(.*?)</li>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                if (part.Groups[1].Success)
                {
                    section = Text(part.Groups[1].Value);
                }
                else
                {
                    changes.Add((section, Text(part.Groups[2].Value)));
                }
            }

            entries.Add(new PatchEntry(Text(titles[index].Groups[1].Value), context.Success ? Text(context.Groups[1].Value) : "", changes));
        }

        return entries;
    }

    private static string Text(string html) =>
        Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")), @"\s+", " ").Replace(" :", ":").Trim();
}
