namespace Kompas.Mcp.Core.Query;

/// <summary>Отбор рёбер; окно — оба конца ребра внутри, мм.</summary>
public sealed class EdgeFilter
{
    public string? Type { get; init; }
    /// <summary>convex | concave | smooth (<see cref="EdgeConvexity.Parse"/>).</summary>
    public string? Convexity { get; init; }
    public int? FaceIndex { get; init; }
    public double? MinX { get; init; }
    public double? MaxX { get; init; }
    public double? MinY { get; init; }
    public double? MaxY { get; init; }
    public double? MinZ { get; init; }
    public double? MaxZ { get; init; }

    /// <summary>Нет ни одного критерия.</summary>
    public bool IsEmpty => Type is null && Convexity is null && FaceIndex is null
        && MinX is null && MaxX is null && MinY is null && MaxY is null && MinZ is null && MaxZ is null;

    /// <summary>Отказ на тип, которого у рёбер не бывает.</summary>
    public void Validate()
    {
        string[] types = ["line", "circle", "arc", "ellipse", "ellipse_arc", "nurbs"];
        if (Type is { } t && !types.Contains(t.Trim().ToLowerInvariant()))
        {
            throw new ArgumentException($"Неизвестный тип ребра '{t}'. Допустимо: {string.Join(" | ", types)}.");
        }
    }

    /// <summary>Ребро проходит все заданные критерии; ofFace — индексы рёбер грани FaceIndex.</summary>
    public bool Matches(EdgeInfo edge, IReadOnlyCollection<int>? ofFace)
    {
        if (Type is { } t && !edge.Type.Equals(t.Trim(), StringComparison.OrdinalIgnoreCase)) return false;
        if (Convexity is { } c && edge.Convexity != c) return false;
        if (FaceIndex is not null && ofFace?.Contains(edge.Index) != true) return false;
        bool Inside((double X, double Y, double Z)? p) => p is not { } q
            || !(q.X < MinX || q.X > MaxX || q.Y < MinY || q.Y > MaxY || q.Z < MinZ || q.Z > MaxZ);
        return Inside(edge.Start) && Inside(edge.End);
    }
}
