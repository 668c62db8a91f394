namespace Kompas.Mcp.Core.Modeling;

/// <summary>Элементарное тело без эскиза.</summary>
public enum PrimitiveKind { Block, Cylinder, Sphere, Cone }
