/*
 * Validates one measure operand and describes it back in Russian. An operand is a kind from a
 * fixed list, an index, a point or neither depending on the kind, and an optional component.
 * ModelInspectionService later resolves these same kind strings into model objects.
 */
using static Kompas.Mcp.Core.Query.InspectionText;

namespace Kompas.Mcp.Core.Query;

/// <summary>Объект измерения: вид, индекс или точка, компонент.</summary>
public sealed record MeasureTarget(string Kind, int? Index, (double X, double Y, double Z)? Point, int? Component)
{
    private static readonly Dictionary<string, string> Names = new()
    {
        ["face"] = "грань", ["edge"] = "ребро", ["vertex"] = "вершина", ["body"] = "тело",
        ["origin"] = "начало координат", ["axis_x"] = "ось X", ["axis_y"] = "ось Y", ["axis_z"] = "ось Z",
        ["plane_xy"] = "плоскость XY", ["plane_xz"] = "плоскость XZ", ["plane_yz"] = "плоскость YZ",
    };

    /// <summary>label — номер объекта в ошибке.</summary>
    public static MeasureTarget Parse(string kind, int? index, double? x, double? y, double? z, string label, int? component)
    {
        // A null kind becomes empty and fails the known-kind check. A point exists only when all
        // three coordinates are given.
        string k = (kind ?? "").Trim().ToLowerInvariant();
        (double, double, double)? point = x is { } px && y is { } py && z is { } pz ? (px, py, pz) : null;
        // Arms are tried in order, so the unknown-kind and partial-point checks come first. Faces
        // and bodies need exactly one of index or point. Edges and vertices need an index only.
        // Origin, axes and planes take neither.
        string? error = k switch
        {
            _ when !Names.ContainsKey(k) => $"неизвестный тип '{kind}'. Допустимо: {string.Join(" | ", Names.Keys)}",
            _ when point is null && (x ?? y ?? z) is not null => $"точка задаётся всеми тремя координатами x{label}, y{label}, z{label}",
            "face" or "body" when index is not null && point is not null => "либо индекс, либо точка — не оба",
            "face" or "body" when index is null && point is null => $"нужен index{label} или точка x{label}, y{label}, z{label}",
            "edge" or "vertex" when index is null || point is not null => $"{Names[k]} задаётся только индексом index{label}",
            "face" or "body" or "edge" or "vertex" => null,
            _ when index is not null || point is not null => $"{Names[k]} задаётся без индекса и точки",
            _ => null,
        };
        return error is null ? new(k, index, point, component) : throw new ArgumentException($"Объект {label}: {error}.");
    }

    /// <summary>
    /// Kind must be a key of Names, which Parse ensures. A target built directly with another kind
    /// throws here.
    /// </summary>
    public string Describe() => Names[Kind] + (Index is { } i ? $" [{i}]" : "")
        + (Point is { } p ? Inv($" в точке ({p.X:0.###}, {p.Y:0.###}, {p.Z:0.###})") : "") + (Component is { } c ? $" компонента [{c}]" : "");
}
