namespace Kompas.Mcp.Core.Modeling;

/// <summary>Базовая плоскость детали.</summary>
public enum BasePlane { XOY, XOZ, YOZ }
