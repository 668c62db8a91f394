using static Kompas.Mcp.Core.Query.InspectionText;

namespace Kompas.Mcp.Core.Query;

/// <summary>Текст ответа measure.</summary>
public static class MeasureText
{
    /// <summary>Расстояние, угол и ближайшие точки двух объектов.</summary>
    public static string Render(MeasureTarget first, MeasureTarget second, MeasureResult result) =>
        Inv($"{first.Describe()} ↔ {second.Describe()}: расстояние {result.Distance:F3} мм")
        + (result.Angle is { } a ? Inv($", угол {a:F2}°") : ", угол не определён")
        + $"; ближайшие точки {Point(result.Point1)} и {Point(result.Point2)}"
        + (result.Distance < 1e-6 ? " (касание или пересечение)" : "") + ".";
}
