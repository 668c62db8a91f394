/*
 * Axis-aligned box in global millimetres built from 3D points; Of takes the per-coordinate minima
 * and maxima, and Span reads one axis from the two corners.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Габарит в глобальных координатах, мм.</summary>
public sealed record BoundingBox
{
    public double MinX { get; init; }
    public double MinY { get; init; }
    public double MinZ { get; init; }
    public double MaxX { get; init; }
    public double MaxY { get; init; }
    public double MaxZ { get; init; }
    public double SizeX => MaxX - MinX;
    public double SizeY => MaxY - MinY;
    public double SizeZ => MaxZ - MinZ;
    internal double[][] Corners => [[MinX, MinY, MinZ], [MaxX, MaxY, MaxZ]];
    /// <summary>
    /// The cast relies on X, Y and Z being 0, 1 and 2, which are also the corner slots.
    /// </summary>
    internal (double Min, double Max) Span(CoordinateAxis axis) => (Corners[0][(int)axis], Corners[1][(int)axis]);

    /// <summary>
    /// With no points the result is null; each point needs at least three coordinates.
    /// </summary>
    internal static BoundingBox? Of(IEnumerable<double[]> points) => points.ToList() is { Count: > 0 } p ? new()
    {
        MinX = p.Min(q => q[0]), MinY = p.Min(q => q[1]), MinZ = p.Min(q => q[2]),
        MaxX = p.Max(q => q[0]), MaxY = p.Max(q => q[1]), MaxZ = p.Max(q => q[2]),
    } : null;
}
