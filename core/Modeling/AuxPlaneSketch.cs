namespace Kompas.Mcp.Core.Modeling;

/// <summary>Эскиз на вспомогательной плоскости: хендл и нормаль.</summary>
public sealed record AuxPlaneSketch(string Handle, Point3d Normal);
