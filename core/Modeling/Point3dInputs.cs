/*
 * Converts optional {x, y, z} inputs into points.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор списка точек {x, y, z}.</summary>
public static class Point3dInputs
{
    /// <summary>
    /// A null input gives an empty list. A point lacking any coordinate fails, and the error names
    /// its index, such as points[2].
    /// </summary>
    public static IReadOnlyList<Point3d> Parse(Point3dInput[]? points, string parameter) => [.. (points ?? []).Select((p, i) => p is { X: { } x, Y: { } y, Z: { } z }
        ? new Point3d(x, y, z) : throw new ArgumentException($"{parameter}[{i}]: нужны все три координаты x, y, z.", parameter))];
}
