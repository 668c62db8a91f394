namespace Kompas.Mcp.Core.Drawings;

/// <summary>Направление полки выноски.</summary>
public enum ShelfDirection { Auto, Right, Left, Up, Down }
