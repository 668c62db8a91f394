using System.Globalization;
using System.Runtime.InteropServices;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Примитивы и размеры в двумерном содержимом КОМПАС (эскиз, фрагмент) и чтение его обратно. В потоке КОМПАС.</summary>
internal static class SketchDrawing
{
    /// <summary>Построить примитивы; по каждому — объекты КОМПАС, из которых он вышел (пусто — не построен, причина в заметках).</summary>
    public static List<IDrawingObject>[] Draw(IDrawingContainer content, IReadOnlyList<SketchEntity> entities, List<string> notes)
    {
        var parts = SketchFillets.Resolve(entities);
        var drawn = new List<IDrawingObject>[entities.Count];
        for (int i = 0; i < entities.Count; i++)
        {
            SketchEntity e = entities[i];
            try
            {
                drawn[i] = e.Type switch
                {
                    "point" => [content.AddPoint(e.Points[0].X, e.Points[0].Y)],
                    "axis" => [content.AddLineSegment(e.Points[0].X, e.Points[0].Y, e.Points[1].X, e.Points[1].Y, 3)],
                    "text" => [content.AddText(e.Points[0].X, e.Points[0].Y, e.Text!, e.Height, e.FontName, e.WidthFactor, e.Bold, e.Italic, e.Angle)],
                    _ => [.. parts[i].Select(d => d.Arc is not { } a ? (IDrawingObject)content.AddLineSegment(d.A.X, d.A.Y, d.B.X, d.B.Y, 1)
                        : d.Sweep >= 360 ? content.AddCircle(a.Center.X, a.Center.Y, a.Radius)
                        : content.AddArc(a.Center.X, a.Center.Y, a.Radius, a.Start, a.End))],
                };
            }
            catch (COMException ex)
            {
                drawn[i] = [];
                notes.Add($"примитив [{i}] ({e.Type}) не построен: {ex.Message}");
            }
            if (e.Type == "text" && InstalledFonts.Warn(e.FontName) is { } warn) notes.Add($"[{i}] {warn}");
        }
        return drawn;
    }

    /// <summary>Примитивы, фиксация групп без привязки и размеры; ответ — достигнутые значения размеров.</summary>
    public static IReadOnlyList<(string Name, double? Reached)> Dimension(
        IDrawingContainer content, IReadOnlyList<SketchEntity> entities, IReadOnlyList<SketchDimension> dimensions, List<string> notes)
    {
        var drawn = Draw(content, entities, notes);
        if (dimensions.Count == 0) return [];
        foreach (SketchFix fix in SketchDimensions.EntitiesToFix(entities, SketchDimensions.Groups(entities), dimensions))
            drawn[fix.Entity].ForEach(content.Fix);
        return [.. dimensions.Select(d =>
        {
            string name = $"{d.Kind.ToString().ToLowerInvariant()} [{d.Entity}]";
            try
            {
                var (first, firstPoint) = Target(entities, drawn, d.Entity, d.Point);
                (IDrawingObject? second, int secondPoint) = d.To switch
                {
                    { IsRef: true } to => (null, to.Ref!.Trim().ToLowerInvariant() switch { "origin" => 0, "xaxis" => 1, _ => 2 }),
                    { Entity: { } other } to => Target(entities, drawn, other, to.Point),
                    // Без to: длина и проекции — между концами того же отрезка.
                    _ => d.Kind is SketchDimensionKind.Radius or SketchDimensionKind.Diameter ? (null, 0) : (first, 1),
                };
                if (d.To is null && first.DrawingObjectType == DrawingObjectTypeEnum.ksDrLineSeg) firstPoint = 0;
                string value = d.Value.IsExpression ? d.Value.Expression! : d.Value.Value.ToString("R", CultureInfo.InvariantCulture);
                return (name, (double?)content.AddDimension((ksSketchDimensionEnum)(int)d.Kind, first, firstPoint, second, secondPoint, value).Value);
            }
            catch (Exception ex) when (ex is COMException or ArgumentOutOfRangeException)
            {
                notes.Add($"размер {name} не наложен: {ex.Message}");
                return (name, null);
            }
        })];
    }

    /// <summary>Объект КОМПАС и номер его точки для точки <paramref name="point"/> примитива (у ломаной — сторона/вершина).</summary>
    private static (IDrawingObject, int) Target(IReadOnlyList<SketchEntity> entities, List<IDrawingObject>[] drawn, int entity, int? point)
    {
        var objects = drawn[entity];
        int p = point ?? 0;
        return entities[entity].Type switch
        {
            "polyline" or "rectangle" => p < objects.Count ? (objects[p], 0) : (objects[^1], 1),
            _ => (objects[0], p),
        };
    }

    /// <summary>Габарит объектов и все ли его отдали; нет ни одного — null.</summary>
    public static ((double X1, double Y1, double X2, double Y2)? Box, bool Complete) Gabarit(IEnumerable<IDrawingObject> objects)
    {
        (double X1, double Y1, double X2, double Y2)? box = null;
        bool complete = true;
        foreach (IDrawingObject o in objects)
        {
            if (!o.GetGabarit(out double x1, out double y1, out double x2, out double y2))
            {
                complete = false;
                continue;
            }
            box = box is { } b ? (Math.Min(b.X1, x1), Math.Min(b.Y1, y1), Math.Max(b.X2, x2), Math.Max(b.Y2, y2)) : (x1, y1, x2, y2);
        }
        return (box, complete);
    }

    /// <summary>Объект эскиза при чтении: тип словами sketch-entities и координаты.</summary>
    public static SketchPrimitive Describe(IDrawingObject o) => o switch
    {
        ILineSegment l => new(l.Style == 3 ? "axis" : "line", F($"({l.X1:0.###}, {l.Y1:0.###}) – ({l.X2:0.###}, {l.Y2:0.###})")),
        ICircle c => new("circle", F($"центр ({c.Xc:0.###}, {c.Yc:0.###}), R {c.Radius:0.###}")),
        IArc a => new("arc", F($"центр ({a.Xc:0.###}, {a.Yc:0.###}), R {a.Radius:0.###}, {a.Angle1:0.###}° → {a.Angle2:0.###}° против часовой")),
        IPoint p => new("point", F($"({p.X:0.###}, {p.Y:0.###})")),
        IDrawingText => new("text", ""),
        _ => new(o.DrawingObjectType == DrawingObjectTypeEnum.ksDrInsertFragment ? "fragment" : o.DrawingObjectType.ToString(), ""),
    };

    /// <summary>Состав 2D-документа: число объектов по видам и габарит.</summary>
    public static string Contents(IDrawingObject[] objects)
    {
        string counts = string.Join(", ", objects.GroupBy(o => o.DrawingObjectType).OrderBy(g => g.Key).Select(g => g.Key switch
        {
            DrawingObjectTypeEnum.ksDrLineSeg => "отрезков",
            DrawingObjectTypeEnum.ksDrCircle => "окружностей",
            DrawingObjectTypeEnum.ksDrArc => "дуг",
            DrawingObjectTypeEnum.ksDrPoint => "точек",
            DrawingObjectTypeEnum.ksDrText => "надписей",
            DrawingObjectTypeEnum.ksDrDimension => "размеров",
            _ => "вставок фрагментов",
        } + " " + g.Count()));
        var (box, _) = Gabarit(objects);
        return (counts.Length == 0 ? "пусто" : counts) + (box is { } b
            ? F($"; габарит {b.X2 - b.X1:0.###}×{b.Y2 - b.Y1:0.###} мм, X [{b.X1:0.###}; {b.X2:0.###}], Y [{b.Y1:0.###}; {b.Y2:0.###}]") : "");
    }

    private static string F(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);
}
