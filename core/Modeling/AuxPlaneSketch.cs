namespace Kompas.Mcp.Core.Modeling;

/// <summary>Эскиз на вспомогательной плоскости: хендл и единичная нормаль плоскости.</summary>
public sealed record AuxPlaneSketch(string Handle, Point3d Frame);
