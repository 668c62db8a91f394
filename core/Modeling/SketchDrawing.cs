/*
 * Writes sketch entities and driving dimensions into a KOMPAS drawing container, and reads drawn
 * objects back as text. Draw yields one object list per entity. Dimension calls Draw, fixes the
 * entities SketchDimensions picks, then binds each dimension to drawn objects. A failure of one
 * entity or dimension becomes a note instead of stopping the rest.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Примитивы и размеры в 2D-содержимом КОМПАС и чтение обратно.</summary>
internal static class SketchDrawing
{
    public static List<IDrawingObject>[] Draw(IDrawingContainer c, IReadOnlyList<SketchEntity> entities, List<string> notes)
    {
        var parts = SketchFillets.Resolve(entities);
        return [.. entities.Select((e, i) =>
        {
            if (e.Type == "text" && InstalledFonts.Warn(e.FontName) is { } warn) notes.Add($"[{i}] {warn}");
            var (x, y) = e.Points[0];
            try
            {
                // Style 3 marks an axis line, which Describe reads back as axis; other lines use
                // style 1. Contour types draw their SketchFillets pieces: a line, a circle when
                // the piece's Sweep reaches 360, or otherwise an arc.
                return e.Type switch
                {
                    "point" => [c.AddPoint(x, y)],
                    "axis" => [c.AddLineSegment(x, y, e.Points[1].X, e.Points[1].Y, 3)],
                    "text" => [c.AddText(x, y, e.Text!, e.Height, e.FontName, e.WidthFactor, e.Bold, e.Italic, e.Angle)],
                    _ => parts[i].Select(d => d.Arc is not { } a ? c.AddLineSegment(d.A.X, d.A.Y, d.B.X, d.B.Y, 1)
                        : d.Sweep >= 360 ? c.AddCircle(a.C.X, a.C.Y, a.R) : (IDrawingObject)c.AddArc(a.C.X, a.C.Y, a.R, a.Start, a.End)).ToList(),
                };
            }
            catch (COMException ex)
            {
                notes.Add($"примитив [{i}] ({e.Type}) не построен: {ex.Message}");
                // The empty list keeps drawn[i] aligned with entities[i] for the dimensions.
                return new List<IDrawingObject>();
            }
        })];
    }

    public static IReadOnlyList<(string Name, double? Reached)> Dimension(
        IDrawingContainer c, IReadOnlyList<SketchEntity> entities, IReadOnlyList<SketchDimension> dimensions, List<string> notes)
    {
        var drawn = Draw(c, entities, notes);
        // Fixing covers every drawn object of the chosen entity, and happens only when dimensions
        // exist.
        foreach (SketchFix fix in dimensions.Count == 0 ? [] : SketchDimensions.EntitiesToFix(entities, SketchDimensions.Groups(entities), dimensions))
            drawn[fix.Entity].ForEach(c.Fix);
        // Вершина p ломаной — начало стороны p.
        (IDrawingObject, int) At(int i, int? point) => entities[i].Type is "polyline" or "rectangle"
            ? point < drawn[i].Count || point is null ? (drawn[i][point ?? 0], 0) : (drawn[i][^1], 1)
            : (drawn[i][0], point ?? 0);
        return [.. dimensions.Select(d =>
        {
            string name = $"{d.Kind.ToString().ToLowerInvariant()} [{d.Entity}]";
            // ArgumentOutOfRangeException arises when At indexes the empty list of an entity that
            // failed to draw.
            try
            {
                // For a polyline, a point past the last side picks that side's end: with 3
                // vertices, point 2 gives side 1, point 1. Refs origin, xAxis and yAxis become
                // points 0, 1 and 2 with no object.
                var (first, p1) = At(d.Entity, d.Point);
                // Без to — между концами того же отрезка.
                var (second, p2) = d.To switch
                {
                    { IsRef: true } r => (null, r.Ref!.Trim().ToLowerInvariant() switch { "origin" => 0, "xaxis" => 1, _ => 2 }),
                    { Entity: { } t } r => At(t, r.Point),
                    _ => d.Kind is SketchDimensionKind.Radius or SketchDimensionKind.Diameter ? (null, 0) : (first, 1),
                };
                // Without to, a line dimension always spans points 0 and 1 of one segment,
                // whatever point was given.
                if (d.To is null && first is ILineSegment) p1 = 0;
                // The kind is cast to ksSketchDimensionEnum by ordinal, the value is passed as its
                // text, and the returned Value is reported as reached.
                return (name, (double?)c.AddDimension((ksSketchDimensionEnum)d.Kind, first, p1, second, p2, d.Value.ToString()).Value);
            }
            catch (Exception ex) when (ex is COMException or ArgumentOutOfRangeException)
            {
                notes.Add($"размер {name} не наложен: {ex.Message}");
                return (name, null);
            }
        })];
    }

    /// <summary>
    /// No objects gives (null, true). An object whose GetGabarit returns false leaves the box
    /// unchanged and clears Complete.
    /// </summary>
    public static ((double X1, double Y1, double X2, double Y2)? Box, bool Complete) Gabarit(IEnumerable<IDrawingObject> objects)
    {
        (double X1, double Y1, double X2, double Y2)? box = null;
        bool complete = true;
        foreach (IDrawingObject o in objects)
            if (o.GetGabarit(out double x1, out double y1, out double x2, out double y2))
                box = box is { } b ? (Math.Min(b.X1, x1), Math.Min(b.Y1, y1), Math.Max(b.X2, x2), Math.Max(b.Y2, y2)) : (x1, y1, x2, y2);
            else complete = false;
        return (box, complete);
    }

    /// <summary>
    /// Unrecognised object kinds are reported as text with empty geometry.
    /// </summary>
    public static (string, string) Describe(IDrawingObject o) => o switch
    {
        ILineSegment l => (l.Style == 3 ? "axis" : "line", F($"({l.X1}, {l.Y1}) – ({l.X2}, {l.Y2})")),
        ICircle c => ("circle", F($"центр ({c.Xc}, {c.Yc}), R {c.Radius}")),
        IArc a => ("arc", F($"центр ({a.Xc}, {a.Yc}), R {a.Radius}, {a.Angle1}° → {a.Angle2}° против часовой")),
        IPoint p => ("point", F($"({p.X}, {p.Y})")),
        _ => ("text", ""),
    };

    /// <summary>
    /// Counts objects per type, ordered by type value. Values 1–6 pick the words in order; any
    /// other value is counted as fragment inserts.
    /// </summary>
    public static string Contents(IDrawingObject[] objects) =>
        (objects.Length == 0 ? "пусто" : string.Join(", ", objects.GroupBy(o => o.DrawingObjectType).OrderBy(g => g.Key)
            .Select(g => $"{((int)g.Key - 1 is >= 0 and < 6 and var k ? "отрезков окружностей дуг точек надписей размеров".Split()[k] : "вставок фрагментов")} {g.Count()}")))
        + (Gabarit(objects).Box is { } b ? "; габарит " + Box(b.X1, b.Y1, b.X2, b.Y2) : "");

    /// <summary>
    /// Width×height first, then the X and Y ranges.
    /// </summary>
    internal static string Box(double x1, double y1, double x2, double y2) => F($"{x2 - x1}×{y2 - y1} мм, X [{x1}; {x2}], Y [{y1}; {y2}]");

    // Числа — до тысячных, без «-0».
    internal static string F(FormattableString text) => string.Format(CultureInfo.InvariantCulture, text.Format,
        [.. text.GetArguments().Select(a => a is double d ? Math.Round(d, 3) + 0.0 : a)]);
}
