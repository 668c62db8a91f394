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
        if (t.Length == 0)
            return new(ToleranceKind.None);
        if (Regex.IsMatch(t, @"^[A-Za-z]{1,2}\d{1,2}(/[A-Za-z]{1,2}\d{1,2})?$"))
            return new(ToleranceKind.Fit, t);
        var sym = Regex.Match(t, @"^(±|\+-|\+/-)(\d+(\.\d+)?)$");
        if (sym.Success)
        {
            var v = double.Parse(sym.Groups[2].Value, CultureInfo.InvariantCulture);
            return new(ToleranceKind.Symmetric, Upper: v, Lower: -v);
        }
        var dev = Regex.Match(t, @"^([+-]?\d+(\.\d+)?)/([+-]?\d+(\.\d+)?)$");
        if (dev.Success)
            return new(ToleranceKind.Deviations,
                Upper: double.Parse(dev.Groups[1].Value, CultureInfo.InvariantCulture),
                Lower: double.Parse(dev.Groups[3].Value, CultureInfo.InvariantCulture));
        throw new ArgumentException($"Не разобран допуск '{t}'. Допустимо: \"H9\" | \"H7/g6\" | \"±0.1\" | \"+0.2/-0.1\".");
    }
}
