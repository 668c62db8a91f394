namespace Kompas.Mcp.Core.Modeling;

/// <summary>Габаритный параллелепипед в глобальных координатах, мм.</summary>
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
}
