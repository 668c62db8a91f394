using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Validation;

/// <summary>Габарит растёт вдоль оси на Depth мм (если известна) от плоскости эскиза с габаритом Sketch.</summary>
public sealed record AxialExtrusion(CoordinateAxis Axis, bool TowardPositive, double? Depth, BoundingBox? Sketch = null) : BuildExpectation;
