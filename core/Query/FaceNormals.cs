/*
 * Turns a normal, given either as a signed axis name or as three comma-separated numbers, into a
 * unit vector. A blank string gives null, meaning no normal. Unparsable or zero input throws
 * ArgumentException.
 */
using System.Globalization;

namespace Kompas.Mcp.Core.Query;

/// <summary>Нормаль отбора: X|-X|Y|-Y|Z|-Z или «x,y,z» → единичный вектор.</summary>
public static class FaceNormals
{
    public static (double X, double Y, double Z)? Parse(string? normal)
    {
        if (string.IsNullOrWhiteSpace(normal)) return null;
        // Axis names match case-insensitively after trimming. Any other text is split on commas,
        // and each part that fails invariant-culture parsing becomes NaN, so the check below
        // rejects it.
        double[] v = normal.Trim().ToUpperInvariant() switch
        {
            "X" or "+X" => [1, 0, 0], "-X" => [-1, 0, 0],
            "Y" or "+Y" => [0, 1, 0], "-Y" => [0, -1, 0],
            "Z" or "+Z" => [0, 0, 1], "-Z" => [0, 0, -1],
            var text => [.. text.Split(',').Select(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN)],
        };
        if (v.Length != 3 || v.Any(double.IsNaN))
            throw new ArgumentException($"Нормаль '{normal}' не распознана: X|-X|Y|-Y|Z|-Z или три числа через запятую, например «0,0,-1».");
        // Example: «0,0,-2» has length 2 and yields (0, 0, -1). A length up to 1e-12 counts as a
        // zero vector.
        double length = Math.Sqrt(v.Sum(c => c * c));
        return length > 1e-12 ? (v[0] / length, v[1] / length, v[2] / length) : throw new ArgumentException("Нормаль не может быть нулевым вектором.");
    }
}
