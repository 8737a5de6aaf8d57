/*
 * Parses and formats timestamps in UTC using the invariant culture. ParseDateTime treats text
 * without a zone as UTC and returns null for blank or unparseable input. FormatDateTime emits the
 * round-trip "O" form.
 */
using System.Globalization;

namespace GalriVo.Licensing;

public static class DateTimeHelpers
{
    public static DateTimeOffset UtcNow() => DateTimeOffset.UtcNow;

    public static DateTimeOffset? ParseDateTime(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (DateTimeOffset.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed))
            return parsed.ToUniversalTime();
        return null;
    }

    public static string? FormatDateTime(DateTimeOffset? value)
        => value?.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);
}
