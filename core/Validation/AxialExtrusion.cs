using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Validation;

/// <summary>Габарит растёт вдоль оси на Depth мм (если известна).</summary>
public sealed record AxialExtrusion(CoordinateAxis Axis, bool TowardPositive, double? Depth) : BuildExpectation;
