using System.Globalization;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Допуск размера: поле допуска (Fit) или верхнее и нижнее отклонения.</summary>
public sealed record DimensionTolerance(ToleranceKind Kind, string Fit = "", double Upper = 0, double Lower = 0)
{
    /// <summary>Текст допуска для размера: "H9", "±0.1", "+0.2/-0.1"; без допуска — "".</summary>
    public override string ToString() => Kind switch
    {
        ToleranceKind.Fit => Fit,
        ToleranceKind.Symmetric => "±" + Upper.ToString("0.###", CultureInfo.InvariantCulture),
        ToleranceKind.Deviations => $"{Signed(Upper)}/{Signed(Lower)}",
        _ => "",
    };

    private static string Signed(double v) => v.ToString("+0.###;-0.###;0", CultureInfo.InvariantCulture);
}
