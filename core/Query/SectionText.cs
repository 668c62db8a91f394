using Kompas.Mcp.Core.Modeling;
using static Kompas.Mcp.Core.Query.InspectionText;

namespace Kompas.Mcp.Core.Query;

/// <summary>Текст ответа measure_section.</summary>
public static class SectionText
{
    /// <summary>Площадь, центр тяжести, габарит и моменты сечения; оси моментов — оси плоскости.</summary>
    public static string Render(SectionResult result)
    {
        var (u, v, n) = Axes(result.Request.Plane);
        SectionRequest r = result.Request;
        return Inv($"Сечение {r.Plane} при {n} = {r.Offset:0.###} мм ({(r.BodyIndex is { } i ? $"тело [{i}]" : "все твёрдые тела")}): ")
            + Inv($"площадь {result.Area:F2} мм², центр тяжести {Point(result.Centroid)} мм, габарит {Size(result.Box)}; ")
            + Inv($"центральные моменты инерции I{u} = {result.InertiaU:F2} мм⁴, I{v} = {result.InertiaV:F2} мм⁴; ")
            + Inv($"моменты сопротивления W{u} = {result.ModulusU:F2} мм³, W{v} = {result.ModulusV:F2} мм³.");
    }

    /// <summary>Оси плоскости U, V и её нормаль.</summary>
    internal static (char U, char V, char Normal) Axes(BasePlane plane) => plane switch
    {
        BasePlane.XOY => ('x', 'y', 'z'),
        BasePlane.XOZ => ('x', 'z', 'y'),
        _ => ('y', 'z', 'x'),
    };
}
