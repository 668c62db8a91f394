using System.Globalization;

namespace Kompas.Mcp.Core.Query;

/// <summary>Нормаль отбора граней: X|-X|Y|-Y|Z|-Z или «x,y,z».</summary>
public static class FaceNormals
{
    /// <summary>Единичный вектор; пусто — null (без отбора).</summary>
    public static (double X, double Y, double Z)? Parse(string? normal)
    {
        if (string.IsNullOrWhiteSpace(normal)) return null;
        string text = normal.Trim().ToUpperInvariant();
        (double X, double Y, double Z)? axis = text switch
        {
            "X" or "+X" => (1, 0, 0), "-X" => (-1, 0, 0),
            "Y" or "+Y" => (0, 1, 0), "-Y" => (0, -1, 0),
            "Z" or "+Z" => (0, 0, 1), "-Z" => (0, 0, -1),
            _ => null,
        };
        if (axis is not null) return axis;
        double[] v = text.Split(',', StringSplitOptions.TrimEntries)
            .Select(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN).ToArray();
        if (v.Length != 3 || v.Any(double.IsNaN))
        {
            throw new ArgumentException($"Нормаль '{normal}' не распознана: X|-X|Y|-Y|Z|-Z или три числа через запятую, например «0,0,-1».");
        }

        double length = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
        return length > 1e-12
            ? (v[0] / length, v[1] / length, v[2] / length)
            : throw new ArgumentException("Нормаль не может быть нулевым вектором.");
    }
}
