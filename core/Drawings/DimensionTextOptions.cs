/*
 * Parses dimension text options from tool strings, with a missing prefix, suffix or override
 * becoming "". Before the tolerance is matched, spaces are removed and commas become dots, so
 * "+0,2 / -0,1" parses like "+0.2/-0.1".
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Текст размера: допуск, текст до и после номинала, замена номинала.</summary>
public sealed record DimensionTextOptions(DimensionTolerance Tolerance, string Prefix, string Suffix, string TextOverride)
{
    /// <summary>Разбирает допуск "H9" | "H7/g6" | "±0.1" | "+0.2/-0.1"; пустой — без допуска.</summary>
    public static DimensionTextOptions Parse(string? tolerance, string? prefix, string? suffix, string? textOverride) =>
        new(ParseTolerance((tolerance ?? "").Replace(" ", "").Replace(',', '.')), prefix ?? "", suffix ?? "", textOverride ?? "");

    private static DimensionTolerance ParseTolerance(string t)
    {
        // Reads a captured group with invariant culture, which the comma-to-dot replacement makes
        // sufficient.
        double D(Match m, int g) => double.Parse(m.Groups[g].Value, CultureInfo.InvariantCulture);
        if (t.Length == 0)
            return new(ToleranceKind.None);
        // A fit is one or two letters then one or two digits, optionally paired with another, so
        // "H7/g6" matches and "H123" does not.
        if (Regex.IsMatch(t, @"^[A-Za-z]{1,2}\d{1,2}(/[A-Za-z]{1,2}\d{1,2})?$"))
            return new(ToleranceKind.Fit, t);
        // "±0.1", "+-0.1" and "+/-0.1" all give Upper 0.1 and Lower -0.1.
        if (Regex.Match(t, @"^(±|\+-|\+/-)(\d+(\.\d+)?)$") is { Success: true } s)
            return new(ToleranceKind.Symmetric, Upper: D(s, 2), Lower: -D(s, 2));
        // Two signed numbers are kept in the written order: "+0.2/-0.1" gives Upper 0.2 and Lower
        // -0.1.
        if (Regex.Match(t, @"^([+-]?\d+(\.\d+)?)/([+-]?\d+(\.\d+)?)$") is { Success: true } d)
            return new(ToleranceKind.Deviations, Upper: D(d, 1), Lower: D(d, 3));
        throw new ArgumentException($"Не разобран допуск '{t}'. Допустимо: \"H9\" | \"H7/g6\" | \"±0.1\" | \"+0.2/-0.1\".");
    }
}
