/*
 * Base for face and edge filters: an optional type, checked on init against the allowed list, plus
 * optional per-axis window bounds in millimetres. Derived filters call Fits with an element's type
 * and point.
 */
namespace Kompas.Mcp.Core.Query;

/// <summary>Отбор граней или рёбер: тип (неизвестный — отказ) и окно, мм.</summary>
public abstract class GeometryFilter(string what, string[] types)
{
    public string? Type
    {
        get;
        // The check trims and lowercases the value, so the allowed types must be lowercase. The
        // value itself is stored as given, untrimmed.
        init => field = value is null || types.Contains(value.Trim().ToLowerInvariant()) ? value
            : throw new ArgumentException($"Неизвестный тип {what} '{value}'. Допустимо: {string.Join(" | ", types)}.");
    }

    public double? MinX { get; init; }
    public double? MaxX { get; init; }
    public double? MinY { get; init; }
    public double? MaxY { get; init; }
    public double? MinZ { get; init; }
    public double? MaxZ { get; init; }

    public virtual bool IsEmpty => Type is null && MinX is null && MaxX is null && MinY is null && MaxY is null && MinZ is null && MaxZ is null;

    /// <summary>
    /// A null bound makes the lifted comparison false, so that bound never rejects. A null point
    /// always passes the window.
    /// </summary>
    private protected bool Fits(string type, (double X, double Y, double Z)? p) => (Type is null || type.Equals(Type.Trim(), StringComparison.OrdinalIgnoreCase))
        && (p is not { } q || !(q.X < MinX || q.X > MaxX || q.Y < MinY || q.Y > MaxY || q.Z < MinZ || q.Z > MaxZ));
}
