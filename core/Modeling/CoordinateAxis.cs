namespace Kompas.Mcp.Core.Modeling;

/// <summary>Ось глобальной системы координат.</summary>
public enum CoordinateAxis { X, Y, Z }
