/*
 * Holds a parsed sketch primitive and turns it into straight edges or counterclockwise arc edges
 * that fillet resolution works on. Anchors gives the defining points. A rectangle's two corners
 * become four, an arc gives its center, start and end points, and other types give their points as
 * stored. Edges joins these anchors into SketchEdge values, and SketchEdge measures sweep and
 * length and samples arcs into points.
 */
using P = (double X, double Y);

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разобранный примитив эскиза, мм и градусы.</summary>
public sealed record SketchEntity(string Type, IReadOnlyList<P> Points, double Radius = 0, double StartAngle = 0, double EndAngle = 0,
    bool Closed = false, string? Text = null, double Height = 0, string? FontName = null, double WidthFactor = 1, bool Bold = false,
    bool Italic = false, double Angle = 0)
{
    /// <summary>
    /// The rectangle corners come out as (x0,y0), (x1,y0), (x1,y1), (x0,y1), so consecutive anchors
    /// form its four sides. An arc's start and end anchors are computed on the circle from the
    /// stored angles.
    /// </summary>
    internal IReadOnlyList<P> Anchors() => Type switch
    {
        "rectangle" => [Points[0], (Points[1].X, Points[0].Y), Points[1], (Points[0].X, Points[1].Y)],
        "arc" => [Points[0], At(StartAngle), At(EndAngle)],
        _ => Points,
    };

    internal IEnumerable<SketchEdge> Edges()
    {
        var p = Anchors();
        // An open polyline with n vertices gives n-1 edges. A closed polyline or a rectangle also
        // gets the closing edge through index (i+1) mod count, so a rectangle gives 4. A circle is
        // one full arc that starts and ends at angle 0. Point, axis, fillet and text give no
        // edges.
        return Type switch
        {
            "line" => [new(p[0], p[1])],
            "polyline" or "rectangle" => Enumerable.Range(0, p.Count - (Closed || Type == "rectangle" ? 0 : 1))
                .Select(i => new SketchEdge(p[i], p[(i + 1) % p.Count])),
            "circle" => [new(At(0), At(0), (p[0], Radius, 0, 360))],
            "arc" => [new(p[1], p[2], (p[0], Radius, StartAngle, EndAngle))],
            _ => [],
        };
    }

    private P At(double deg) => SketchEdge.On(Points[0], Radius, deg);
}

/// <summary>Отрезок A–B или дуга против часовой (центр, радиус, углы в градусах).</summary>
internal readonly record struct SketchEdge(P A, P B, (P C, double R, double Start, double End)? Arc = null)
{
    /// <summary>
    /// End−Start is brought into [0,360), so Start 350 and End 10 give 20. A result near zero
    /// counts as a full circle, 360. Straight edges have a sweep of 0.
    /// </summary>
    public double Sweep => Arc is { } a ? ((a.End - a.Start) % 360 + 360) % 360 is var d && d < 1e-9 ? 360 : d : 0;

    /// <summary>
    /// For arcs this is r times the sweep converted to radians, so r 10 with sweep 90 gives about
    /// 15.71.
    /// </summary>
    public double Length => Arc is { } a ? a.R * Sweep * Math.PI / 180 : double.Hypot(B.X - A.X, B.Y - A.Y);

    public IEnumerable<P> Polyline(double step)
    {
        if (Arc is not { } a) return [A, B];
        // The segment count is length/step rounded up and clamped to 8..4096. The n+1 sampled
        // points include both arc ends.
        int n = Math.Clamp((int)Math.Ceiling(Length / step), 8, 4096);
        double s = Sweep;
        return Enumerable.Range(0, n + 1).Select(i => On(a.C, a.R, a.Start + s * i / n));
    }

    public static P On(P c, double r, double deg) => (c.X + r * Math.Cos(deg * Math.PI / 180), c.Y + r * Math.Sin(deg * Math.PI / 180));

    /// <summary>
    /// Manhattan distance below 1e-6 counts as the same point.
    /// </summary>
    public static bool Near(P a, P b) => Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y) < 1e-6;
}
