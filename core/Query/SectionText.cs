using Kompas.Mcp.Core.Modeling;
using static Kompas.Mcp.Core.Query.InspectionText;

namespace Kompas.Mcp.Core.Query;

/// <summary>Текст ответа measure_section.</summary>
public static class SectionText
{
    public static string Render(SectionResult s)
    {
        var (u, v, n) = Axes(s.Request.Plane);
        return Inv($"Сечение {s.Request.Plane} при {n} = {s.Request.Offset:0.###} мм ({(s.Request.BodyIndex is { } i ? $"тело [{i}]" : "все твёрдые тела")}): ")
            + Inv($"площадь {s.Area:F2} мм², центр тяжести {Point(s.Centroid)} мм, габарит {Size(s.Box)}; ")
            + Inv($"центральные моменты инерции I{u} = {s.InertiaU:F2} мм⁴, I{v} = {s.InertiaV:F2} мм⁴; ")
            + Inv($"моменты сопротивления W{u} = {s.ModulusU:F2} мм³, W{v} = {s.ModulusV:F2} мм³.");
    }

    /// <summary>
    /// XOY gives U = x, V = y and normal z. Any plane other than XOY and XOZ is treated as YOZ.
    /// </summary>
    internal static (char U, char V, char Normal) Axes(BasePlane plane) => plane switch
    {
        BasePlane.XOY => ('x', 'y', 'z'),
        BasePlane.XOZ => ('x', 'z', 'y'),
        _ => ('y', 'z', 'x'),
    };
}
