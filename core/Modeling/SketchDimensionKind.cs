namespace Kompas.Mcp.Core.Modeling;

/// <summary>Вид управляющего размера эскиза.</summary>
public enum SketchDimensionKind { Length, Horizontal, Vertical, Distance, Radius, Diameter, Angle }
