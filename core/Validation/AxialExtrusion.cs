using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Validation;

/// <summary>Выдавливание вдоль оси: габарит растёт в сторону <paramref name="TowardPositive"/> на <paramref name="Depth"/> мм (если известна).</summary>
public sealed record AxialExtrusion(CoordinateAxis Axis, bool TowardPositive, double? Depth) : BuildExpectation;
