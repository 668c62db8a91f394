/*
 * Edge filter built on GeometryFilter with the allowed edge types. It adds convexity and
 * owning-face conditions.
 */
namespace Kompas.Mcp.Core.Query;

/// <summary>Отбор рёбер; окно — оба конца внутри.</summary>
public sealed class EdgeFilter() : GeometryFilter("ребра", ["line", "circle", "arc", "ellipse", "ellipse_arc", "nurbs"])
{
    public string? Convexity { get; init; }
    public int? FaceIndex { get; init; }

    /// <summary>
    /// Empty only when the base criteria and both extra conditions are unset.
    /// </summary>
    public override bool IsEmpty => base.IsEmpty && Convexity is null && FaceIndex is null;

    /// <summary>ofFace — индексы рёбер грани FaceIndex.</summary>
    public bool Matches(EdgeInfo edge, IReadOnlyCollection<int>? ofFace) => Fits(edge.Type, edge.Start) && Fits(edge.Type, edge.End)
        && (Convexity is null || edge.Convexity == Convexity) && (FaceIndex is null || ofFace?.Contains(edge.Index) == true);
}
