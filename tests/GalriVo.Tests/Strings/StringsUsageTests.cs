/*
 * Checks the catalog from two sides. A hand-written scanner matches each Strings.T key and its
 * argument count in the sources against the English values, and a catalog pass compares every
 * language's placeholders with the English ones. FindCalls walks the text, with Skip passing over
 * comments and literals and Arguments splitting a call by nesting depth. The literals that Skip
 * collects become the candidate keys.
 */
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using GalriVo.Core.Localization;

namespace GalriVo.Tests.StringsCatalog;

/// <summary>
/// Scans the repository's .cs and .xaml sources for Strings.T calls and checks each literal key
/// against the embedded English catalog, with placeholders {0}..{n-1} for n format arguments, and
/// each key's translations against its English value.
/// </summary>
public class StringsUsageTests
{
    /// <summary>
    /// Captures the index of a format placeholder, with an optional alignment and format, so "{0}",
    /// "{1,5}" and "{2:N1}" all yield their index.
    /// </summary>
    private static readonly Regex Placeholder = new(@"\{(\d+)(?:,[^}:]*)?(?::[^}]*)?\}");

    [Fact]
    public void EveryCalledKeyHasAnEnglishValueThatFitsItsArguments()
    {
        var english = LoadEnglish();
        var root = RepositoryRoot();
        var problems = new List<string>();
        var calls = 0;
        foreach (var file in Directory.EnumerateFiles(root, "*.*", SearchOption.AllDirectories)
                     .Where(path => path.EndsWith(".cs") || path.EndsWith(".xaml")))
        {
            var relative = Path.GetRelativePath(root, file);
            var parts = relative.Split(Path.DirectorySeparatorChar);
            // Build output, tests and dot folders are skipped, so test code such as StringsTests,
            // which calls deliberately unknown keys, is not checked.
            if (parts.Any(part => part is "bin" or "obj" or "tests" || part.StartsWith('.'))) continue;

            foreach (var (line, keys, dynamicPrefix, argumentCount) in FindCalls(File.ReadAllText(file)))
            {
                calls++;
                var where = $"{relative}:{line}";
                // For a key built at run time only its literal prefix is known, so any English key
                // starting with it passes; an empty prefix matches every key.
                if (dynamicPrefix is not null)
                {
                    if (!english.Keys.Any(key => key.StartsWith(dynamicPrefix, StringComparison.Ordinal)))
                        problems.Add($"{where}: no key starts with '{dynamicPrefix}'");
                    continue;
                }

                foreach (var key in keys)
                {
                    if (!english.TryGetValue(key, out var value) || string.IsNullOrWhiteSpace(value))
                    {
                        problems.Add($"{where}: '{key}' has no English value");
                        continue;
                    }

                    // Escaped braces are removed first so that "{{0}}" is not counted, and the
                    // indices must be exactly 0 to n-1. For example, two arguments with "{0} and
                    // {0}" give {0}, not {0,1}, and are reported.
                    var used = Placeholder.Matches(value.Replace("{{", "").Replace("}}", ""))
                        .Select(match => int.Parse(match.Groups[1].Value)).ToHashSet();
                    if (!used.SetEquals(Enumerable.Range(0, argumentCount)))
                    {
                        problems.Add($"{where}: '{key}' is called with {argumentCount} argument(s) but reads '{value}'");
                        continue;
                    }

                    try
                    {
                        // string.Format catches what the regex cannot, such as an unbalanced
                        // brace, by throwing FormatException.
                        if (argumentCount > 0) string.Format(value, Enumerable.Repeat<object?>(1.5, argumentCount).ToArray());
                    }
                    catch (FormatException)
                    {
                        problems.Add($"{where}: '{key}' is not a valid format string: '{value}'");
                    }
                }
            }
        }

        // This guard fails the test if the scanner finds too few calls, for instance when the root
        // or the file filter matches little.
        Assert.True(calls > 500, $"only {calls} Strings.T calls found under {root}");
        Assert.True(problems.Count == 0, string.Join(Environment.NewLine, problems));
    }

    [Fact]
    public void EveryKeyHasAValueInEachSupportedLanguageWithTheEnglishPlaceholders()
    {
        var problems = new List<string>();
        foreach (var (key, values) in LoadCatalog())
        {
            // The placeholder lists are sorted, so a translation may reorder placeholders, but a
            // missing, extra or differently formatted one fails. A key with no English value
            // compares against an empty list.
            var english = Placeholders(values.GetValueOrDefault("en", ""));
            foreach (var language in Strings.SupportedLanguages)
            {
                if (!values.TryGetValue(language, out var value) || string.IsNullOrWhiteSpace(value))
                    problems.Add($"'{key}' has no {language} value");
                else if (!Placeholders(value).SequenceEqual(english))
                    problems.Add($"'{key}' [{language}] reads '{value}', whose placeholders differ from English");
            }
        }

        Assert.True(problems.Count == 0, string.Join(Environment.NewLine, problems));
    }

    private static List<string> Placeholders(string value) =>
        Placeholder.Matches(value.Replace("{{", "").Replace("}}", "")).Select(match => match.Value).Order(StringComparer.Ordinal).ToList();

    private static Dictionary<string, string> LoadEnglish() =>
        LoadCatalog().ToDictionary(entry => entry.Key, entry => entry.Value.GetValueOrDefault("en", ""));

    private static Dictionary<string, Dictionary<string, string>> LoadCatalog()
    {
        var assembly = typeof(Strings).Assembly;
        var name = assembly.GetManifestResourceNames().Single(value => value.EndsWith("strings.json", StringComparison.OrdinalIgnoreCase));
        using var stream = assembly.GetManifestResourceStream(name)!;
        using var document = JsonDocument.Parse(stream);
        // Each key maps to an object of language code to text; a null text becomes empty, which
        // both tests treat as missing.
        return document.RootElement.EnumerateObject().ToDictionary(
            entry => entry.Name,
            entry => entry.Value.EnumerateObject().ToDictionary(language => language.Name, language => language.Value.GetString() ?? ""));
    }

    private static string RepositoryRoot()
    {
        for (var directory = new DirectoryInfo(AppContext.BaseDirectory); directory is not null; directory = directory.Parent)
        {
            if (File.Exists(Path.Combine(directory.FullName, "GalriVo.sln"))) return directory.FullName;
        }

        throw new DirectoryNotFoundException("GalriVo.sln not found above " + AppContext.BaseDirectory);
    }

    /// <summary>
    /// Yields each Strings.T call outside comments and string literals: its line, the keys its first
    /// argument can take (one literal, or the literals of a conditional), the literal prefix of a key
    /// built at run time, and the number of format arguments after the key.
    /// </summary>
    private static IEnumerable<(int Line, List<string> Keys, string? DynamicPrefix, int ArgumentCount)> FindCalls(string source)
    {
        const string call = "Strings.T(";
        var i = 0;
        var line = 1;
        var counted = 0;
        while (i < source.Length)
        {
            var skipped = Skip(source, i, null);
            if (skipped > i) { i = skipped; continue; }
            // The exact text "Strings.T(" must not follow an identifier character, so MyStrings.T(
            // is ignored.
            if (string.CompareOrdinal(source, i, call, 0, call.Length) == 0 && (i == 0 || !(char.IsLetterOrDigit(source[i - 1]) || source[i - 1] == '_')))
            {
                // counted resumes where the previous call left off, so each character is checked
                // for a newline only once.
                for (; counted < i; counted++) if (source[counted] == '\n') line++;
                var (arguments, end) = Arguments(source, i + call.Length);
                i = end;
                if (arguments.Count == 0) continue;
                var first = arguments[0];
                var literals = first.Literals;
                string? prefix = null;
                // An interpolated or concatenated key becomes dynamic. For example, $"rank.{tier}"
                // keeps only "rank.", the text before its first hole, as the prefix, and no exact
                // key is checked.
                if (first.Interpolated || first.Text.Contains('+'))
                {
                    prefix = literals.FirstOrDefault() ?? "";
                    literals = [];
                }
                else if (literals.Count == 0)
                {
                    continue; // A key held in a variable: the catalog check covers its values.
                }

                // The arguments after the key give the count, so Strings.T(key, a, b) reports 2.
                yield return (line, literals, prefix, arguments.Count - 1);
                continue;
            }

            i++;
        }
    }

    private sealed record Argument(string Text, List<string> Literals, bool Interpolated);

    /// <summary>
    /// Nesting of (), [] and {} is tracked so that commas inside nested calls or collections do not
    /// split the list. The method returns at the close that matches the call and the index just
    /// after it.
    /// </summary>
    private static (List<Argument> Arguments, int End) Arguments(string source, int start)
    {
        var arguments = new List<Argument>();
        var text = new StringBuilder();
        var literals = new List<string>();
        var interpolated = false;
        var depth = 0;
        var i = start;
        while (i < source.Length)
        {
            // Literals anywhere in an argument join its list, including those inside nested calls,
            // which is how both branches of flag ? "a" : "b" become keys.
            var skipped = Skip(source, i, literals);
            if (skipped > i)
            {
                // Interpolation is detected from the first characters of the skipped span; $@ is
                // also caught because it starts with $.
                if (source[i] == '$' || (source[i] == '@' && i + 1 < source.Length && source[i + 1] == '$')) interpolated = true;
                text.Append(source, i, skipped - i);
                i = skipped;
                continue;
            }

            var c = source[i];
            if (c is '(' or '[' or '{') depth++;
            else if (c is ')' or ']' or '}')
            {
                if (depth == 0)
                {
                    if (text.ToString().Trim().Length > 0) arguments.Add(new Argument(text.ToString(), literals, interpolated));
                    return (arguments, i + 1);
                }

                depth--;
            }
            else if (c == ',' && depth == 0)
            {
                arguments.Add(new Argument(text.ToString(), literals, interpolated));
                text.Clear(); literals = []; interpolated = false;
                i++;
                continue;
            }

            text.Append(c);
            i++;
        }

        return (arguments, i);
    }

    /// <summary>
    /// Returns the index after a comment, string or char literal starting at i (or i itself).
    /// String contents are added to literals when given.
    /// </summary>
    private static int Skip(string s, int i, List<string>? literals)
    {
        // A line comment stops before its newline, and an unclosed block comment runs to the end
        // of the text.
        if (s[i] == '/' && i + 1 < s.Length && s[i + 1] == '/')
        {
            var end = s.IndexOf('\n', i);
            return end < 0 ? s.Length : end;
        }

        if (s[i] == '/' && i + 1 < s.Length && s[i + 1] == '*')
        {
            var end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
            return end < 0 ? s.Length : end + 2;
        }

        // Steps two over an escape, so '\'' ends at its real closing quote; char content is not
        // collected.
        if (s[i] == '\'')
        {
            var j = i + 1;
            while (j < s.Length && s[j] != '\'') j += s[j] == '\\' ? 2 : 1;
            return j + 1;
        }

        var k = i;
        var verbatim = false;
        var interpolated = false;
        // Reads up to two @ or $ prefixes, covering $"", @"", $@"" and @$"". Without a following
        // quote nothing starts here and i is returned.
        while (k < s.Length && (s[k] == '@' || s[k] == '$') && k - i < 2)
        {
            verbatim |= s[k] == '@';
            interpolated |= s[k] == '$';
            k++;
        }

        if (k >= s.Length || s[k] != '"') return i;
        var value = new StringBuilder();
        var holes = 0;
        var literalEnded = false; // Only the text before the first hole is kept: a key's prefix.
        k++;
        while (k < s.Length)
        {
            var c = s[k];
            // Inside a hole, nested strings and comments are skipped whole and braces are counted
            // until the hole closes; nothing is added to the value.
            if (holes > 0)
            {
                var inner = Skip(s, k, null);
                if (inner > k) { k = inner; continue; }
                if (c == '{') holes++;
                else if (c == '}') holes--;
                k++;
                continue;
            }

            // A regular string keeps the escape as written, and the escaped character cannot end
            // the literal.
            if (!verbatim && c == '\\') { if (!literalEnded) value.Append(s, k, 2); k += 2; continue; }
            if (c == '"')
            {
                if (verbatim && k + 1 < s.Length && s[k + 1] == '"') { value.Append('"'); k += 2; continue; }
                break;
            }

            if (interpolated && c == '{')
            {
                // A doubled brace is literal text; a single brace opens a hole, after which the
                // value stops growing.
                if (k + 1 < s.Length && s[k + 1] == '{') { value.Append('{'); k += 2; continue; }
                holes = 1;
                literalEnded = true;
                k++;
                continue;
            }

            if (!literalEnded) value.Append(c);
            k++;
        }

        literals?.Add(value.ToString());
        return k + 1;
    }
}
