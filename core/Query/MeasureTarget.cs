using System.Globalization;

namespace Kompas.Mcp.Core.Query;

/// <summary>Объект измерения: вид, индекс или мировая точка, компонент сборки.</summary>
public sealed record MeasureTarget(string Kind, int? Index, (double X, double Y, double Z)? Point, int? Component)
{
    private static readonly Dictionary<string, string> Names = new()
    {
        ["face"] = "грань", ["edge"] = "ребро", ["vertex"] = "вершина", ["body"] = "тело",
        ["origin"] = "начало координат", ["axis_x"] = "ось X", ["axis_y"] = "ось Y", ["axis_z"] = "ось Z",
        ["plane_xy"] = "плоскость XY", ["plane_xz"] = "плоскость XZ", ["plane_yz"] = "плоскость YZ",
    };

    /// <summary>Проверяет, что объект задан тем способом, который его вид допускает.</summary>
    /// <param name="label">Номер объекта в сообщении об ошибке.</param>
    public static MeasureTarget Parse(string kind, int? index, double? x, double? y, double? z, string label, int? component)
    {
        string k = (kind ?? "").Trim().ToLowerInvariant();
        if (!Names.ContainsKey(k))
        {
            throw new ArgumentException($"Объект {label}: неизвестный тип '{kind}'. Допустимо: {string.Join(" | ", Names.Keys)}.");
        }

        bool anyCoordinate = x is not null || y is not null || z is not null;
        (double, double, double)? point = x is { } px && y is { } py && z is { } pz ? (px, py, pz) : null;
        if (anyCoordinate && point is null)
        {
            throw new ArgumentException($"Объект {label}: точка задаётся всеми тремя координатами x{label}, y{label}, z{label}.");
        }

        string? error = k switch
        {
            "face" or "body" when index is not null && point is not null => "либо индекс, либо точка — не оба",
            "face" or "body" when index is null && point is null => $"нужен index{label} или точка x{label}, y{label}, z{label}",
            "edge" or "vertex" when index is null || point is not null => $"{Names[k]} задаётся только индексом index{label}",
            "face" or "body" or "edge" or "vertex" => null,
            _ when index is not null || point is not null => $"{Names[k]} задаётся без индекса и точки",
            _ => null,
        };
        return error is null
            ? new MeasureTarget(k, index, point, component)
            : throw new ArgumentException($"Объект {label}: {error}.");
    }

    /// <summary>Название объекта для ответа: «грань [3] компонента [1]», «ось X».</summary>
    public string Describe()
    {
        string text = Names[Kind];
        if (Index is { } i) text += $" [{i}]";
        if (Point is { } p) text += string.Create(CultureInfo.InvariantCulture, $" в точке ({p.X:0.###}, {p.Y:0.###}, {p.Z:0.###})");
        return Component is { } c ? $"{text} компонента [{c}]" : text;
    }
}
