namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор примитивов: сначала entities, за ними записи файла.</summary>
public static class SketchEntityInputs
{
    private const string Types = "line | polyline | rectangle | circle | arc | point | axis | fillet | text";

    public static IReadOnlyList<SketchEntity> Parse(IReadOnlyList<SketchEntityInput>? entities, string? entitiesFile) =>
        Parse(entities, string.IsNullOrWhiteSpace(entitiesFile) ? null : SketchEntityFile.Read(entitiesFile));

    public static IReadOnlyList<SketchEntity> Parse(
        IReadOnlyList<SketchEntityInput>? entities, IReadOnlyList<SketchEntityInput>? fromFile) =>
        [.. (entities ?? []).Select((e, i) => One(e, $"entities[{i}]")),
         .. (fromFile ?? []).Select((e, i) => One(e, $"entitiesFile[{i}]"))];

    private static SketchEntity One(SketchEntityInput? input, string at)
    {
        if (input is null) throw new ArgumentException($"{at}: пустая запись — нужен объект {{type, …}}.");
        string type = input.Type?.Trim().ToLowerInvariant() ?? "";
        var points = (input.Points ?? []).Select((p, i) => p is { Length: 2 }
            ? (X: Number(p[0], $"{at}.points[{i}][0]"), Y: Number(p[1], $"{at}.points[{i}][1]"))
            : throw new ArgumentException($"{at}.points[{i}]: точка — пара чисел [x, y].")).ToList();
        double radius = Number(input.Radius, $"{at}.radius");
        var entity = new SketchEntity(type) { Points = points, Radius = radius };
        string need = type switch
        {
            "line" or "axis" => points.Count == 2 && points[0] != points[1] ? "" : "points — две несовпадающие точки [[x1, y1], [x2, y2]]",
            "polyline" => points.Count >= 2 ? "" : "points — не меньше двух вершин; closed — замкнуть",
            "rectangle" => points.Count == 2 && points[0].X != points[1].X && points[0].Y != points[1].Y
                ? "" : "points — два противоположных угла [[x1, y1], [x2, y2]] с ненулевыми сторонами",
            "circle" or "fillet" => points.Count == 1 && radius > 0 ? "" : "points — [[x, y]] (центр, у fillet — угол контура) и radius > 0",
            "arc" => points.Count == 3 || points.Count == 1 && radius > 0 ? ""
                : "points — три точки дуги [[начало], [середина], [конец]] либо центр [[x, y]] с radius, startAngle, endAngle (против часовой)",
            "point" => points.Count == 1 ? "" : "points — одна точка [[x, y]]",
            "text" => !string.IsNullOrEmpty(input.Text) && Number(input.Height, $"{at}.height") > 0 && points.Count <= 1
                ? "" : "text — строка, height > 0 (высота прописной, мм), points — [[x, y]] начала базовой линии (по умолчанию 0, 0)",
            _ => $"type — одно из: {Types}",
        };
        if (need.Length > 0)
            throw new ArgumentException($"{at} (type='{input.Type}'): {need} — help(topic=\"sketch-entities\").");
        return type switch
        {
            "polyline" => entity with { Closed = input.Closed ?? false },
            "arc" when points.Count == 3 => ThreePointArc(points, at),
            "arc" => entity with
            {
                StartAngle = Number(input.StartAngle, $"{at}.startAngle"),
                EndAngle = Number(input.EndAngle, $"{at}.endAngle"),
            },
            "text" => entity with
            {
                Points = points.Count == 0 ? [(0, 0)] : points,
                Text = input.Text,
                Height = Number(input.Height, $"{at}.height"),
                FontName = string.IsNullOrWhiteSpace(input.FontName) ? null : input.FontName.Trim(),
                WidthFactor = input.WidthFactor is > 0 and var w ? w : 1,
                Bold = input.Bold ?? false,
                Italic = input.Italic ?? false,
                Angle = Number(input.Angle, $"{at}.angle"),
            },
            _ => entity,
        };
    }

    /// <summary>Дуга через три точки: центр описанной окружности, обход — через среднюю точку.</summary>
    private static SketchEntity ThreePointArc(List<(double X, double Y)> p, string at)
    {
        var (a, b, c) = (p[0], p[1], p[2]);
        double d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
        if (Math.Abs(d) < 1e-12)
            throw new ArgumentException($"{at} (arc): три точки лежат на одной прямой — дуга через них не проходит.");
        double sa = a.X * a.X + a.Y * a.Y, sb = b.X * b.X + b.Y * b.Y, sc = c.X * c.X + c.Y * c.Y;
        (double X, double Y) o = ((sa * (b.Y - c.Y) + sb * (c.Y - a.Y) + sc * (a.Y - b.Y)) / d,
            (sa * (c.X - b.X) + sb * (a.X - c.X) + sc * (b.X - a.X)) / d);
        double Deg((double X, double Y) q) => Math.Atan2(q.Y - o.Y, q.X - o.X) * 180 / Math.PI;
        // d > 0 — точки идут против часовой: дуга от a к c; иначе та же дуга от c к a.
        return new SketchEntity("arc")
        {
            Points = [o],
            Radius = Math.Sqrt((a.X - o.X) * (a.X - o.X) + (a.Y - o.Y) * (a.Y - o.Y)),
            StartAngle = Deg(d > 0 ? a : c),
            EndAngle = Deg(d > 0 ? c : a),
        };
    }

    /// <summary>Число из JSON/подстановки; не заданное — 0. Невычисленное выражение здесь — ошибка входа.</summary>
    internal static double Number(object? raw, string at)
    {
        ParameterInput? value = ParameterInputs.ParseOptional(raw, at);
        if (value is { IsExpression: true } e)
            throw new ArgumentException($"{at}: выражение «{e.Expression}» здесь не вычисляется — задайте число.", at);
        return value is { Value: var v } && !double.IsFinite(v)
            ? throw new ArgumentException($"{at}: ожидается конечное число.", at)
            : value?.Value ?? 0;
    }
}
