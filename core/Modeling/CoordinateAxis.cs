namespace Kompas.Mcp.Core.Modeling;

/// <summary>Ось глобальной системы.</summary>
public enum CoordinateAxis { X, Y, Z }
