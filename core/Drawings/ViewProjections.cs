using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор списка проекций для набора стандартных видов.</summary>
public static class ViewProjections
{
    /// <summary>Проекции по словам front|back|top|bottom|left|right|iso; не задан — front, top, left.</summary>
    public static IReadOnlyList<ViewProjection> ParseList(string[]? views) =>
        views is null
            ? [ViewProjection.Front, ViewProjection.Top, ViewProjection.Left]
            : views.Select(v => EnumInput.Parse<ViewProjection>(v, "вид")).ToList();
}
