namespace Kompas.Mcp.Core.Drawings;

/// <summary>Ориентация линейного размера.</summary>
public enum DimensionOrientation { Horizontal, Vertical, Parallel }
