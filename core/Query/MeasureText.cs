/*
 * Renders a measurement as one line: both targets, the distance to three decimals, and the angle
 * or «не определён». It then adds the nearest points and a touch note when the distance is under
 * 1e-6 mm.
 */
using static Kompas.Mcp.Core.Query.InspectionText;

namespace Kompas.Mcp.Core.Query;

/// <summary>Текст ответа measure.</summary>
public static class MeasureText
{
    public static string Render(MeasureTarget first, MeasureTarget second, MeasureResult r) =>
        Inv($"{first.Describe()} ↔ {second.Describe()}: расстояние {r.Distance:F3} мм") + (r.Angle is { } a ? Inv($", угол {a:F2}°") : ", угол не определён")
        + $"; ближайшие точки {Point(r.Point1)} и {Point(r.Point2)}" + (r.Distance < 1e-6 ? " (касание или пересечение)" : "") + ".";
}
