/*
 * Checks raw entity inputs and converts them into SketchEntity records. Inline entities come
 * first, then file entities, labelled entities[i] and entitiesFile[i] so errors point at the item.
 * Type is trimmed and lowercased, points and numbers are parsed, and a per-type rule checks counts
 * and values. Optional fields then get their defaults.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор примитивов: entities, затем файл.</summary>
public static class SketchEntityInputs
{
    /// <summary>
    /// A blank path means no file is read.
    /// </summary>
    public static IReadOnlyList<SketchEntity> Parse(IReadOnlyList<SketchEntityInput>? entities, string? entitiesFile) =>
        Parse(entities, string.IsNullOrWhiteSpace(entitiesFile) ? null : SketchEntityFile.Read(entitiesFile));

    public static IReadOnlyList<SketchEntity> Parse(IReadOnlyList<SketchEntityInput>? entities, IReadOnlyList<SketchEntityInput>? fromFile) =>
        [.. (entities ?? []).Select((e, i) => One(e, $"entities[{i}]")), .. (fromFile ?? []).Select((e, i) => One(e, $"entitiesFile[{i}]"))];

    /// <summary>
    /// Trims the font name; a blank or null name becomes null.
    /// </summary>
    internal static string? Font(string? name) => string.IsNullOrWhiteSpace(name) ? null : name.Trim();

    private static SketchEntity One(SketchEntityInput? e, string at)
    {
        // A point with any length other than 2 fails immediately. Each coordinate goes through
        // Number.
        var p = (e?.Points ?? []).Select((q, i) => q is { Length: 2 }
            ? (X: Number(q[0], $"{at}.points[{i}][0]"), Y: Number(q[1], $"{at}.points[{i}][1]"))
            : throw new ArgumentException($"{at}.points[{i}]: точка — пара чисел [x, y].")).ToList();
        // A missing type becomes empty and reaches the default branch, which lists the valid
        // types.
        string type = e?.Type?.Trim().ToLowerInvariant() ?? "";
        double r = Number(e?.Radius, at + ".radius"), h = Number(e?.Height, at + ".height");
        // An empty result means valid. A rectangle needs corners that differ in both X and Y, so a
        // zero-width box is rejected. Text needs a non-empty string and a positive height, with at
        // most one point.
        string need = type switch
        {
            "line" or "axis" => p.Count == 2 && p[0] != p[1] ? "" : "points — две разные точки",
            "polyline" => p.Count >= 2 ? "" : "points — не меньше двух вершин",
            "rectangle" => p.Count == 2 && p[0].X != p[1].X && p[0].Y != p[1].Y ? "" : "points — два противоположных угла",
            "circle" or "fillet" or "arc" => p.Count == 1 && r > 0 ? "" : "points — [[x, y]] (центр; у fillet — угол контура) и radius > 0",
            "point" => p.Count == 1 ? "" : "points — одна точка",
            "text" => !string.IsNullOrEmpty(e!.Text) && h > 0 && p.Count <= 1 ? "" : "text, height > 0 и points — [[x, y]] начала строки",
            _ => "type — одно из: line | polyline | rectangle | circle | arc | point | axis | fillet | text",
        };
        if (need.Length > 0)
            throw new ArgumentException($"{at} ({e?.Type}): {need} — help(topic=\"sketch-entities\").");
        // Text without a point is placed at (0,0). A WidthFactor that is missing or not above 0
        // becomes 1. Angles are parsed but not range-checked.
        return new(type, type == "text" && p.Count == 0 ? [(0, 0)] : p, r, Number(e!.StartAngle, at + ".startAngle"), Number(e.EndAngle, at + ".endAngle"),
            e.Closed ?? false, e.Text, h, Font(e.FontName), e.WidthFactor is > 0 and var w ? w : 1, e.Bold ?? false, e.Italic ?? false, Number(e.Angle, at + ".angle"));
    }

    /// <summary>
    /// A missing value gives 0. Expressions are refused because nothing evaluates them here. NaN
    /// and infinities are refused too.
    /// </summary>
    private static double Number(object? raw, string at) => ParameterInputs.ParseOptional(raw, at) switch
    {
        { IsExpression: true } x => throw new ArgumentException($"{at}: выражение «{x}» здесь не вычисляется — задайте число.", at),
        { Value: var v } when !double.IsFinite(v) => throw new ArgumentException($"{at}: нужно конечное число.", at),
        var x => x?.Value ?? 0,
    };
}
