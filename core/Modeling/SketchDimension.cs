namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разобранный управляющий размер.</summary>
public sealed record SketchDimension(SketchDimensionKind Kind, int Entity, int? Point, SketchDimensionInput.Target? To, ParameterInput Value);
