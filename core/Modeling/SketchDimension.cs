namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разобранный размер; <see cref="Resolved"/> — значение, вычисленное до открытия эскиза.</summary>
public sealed record SketchDimension(
    SketchDimensionKind Kind, int Entity, int? Point, SketchDimensionTarget? To, ParameterInput Value, double? Resolved = null);
