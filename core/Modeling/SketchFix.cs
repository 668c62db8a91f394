namespace Kompas.Mcp.Core.Modeling;

/// <summary>Фиксируемый примитив: группа без привязки не уплывёт.</summary>
public sealed record SketchFix(int Entity);
