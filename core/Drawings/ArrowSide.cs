namespace Kompas.Mcp.Core.Drawings;

/// <summary>Сторона линии разреза, куда смотрят стрелки взгляда.</summary>
public enum ArrowSide { Left, Right }
