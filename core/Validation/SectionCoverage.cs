using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Validation;

/// <summary>Тело заполняет огибающую сечений вдоль оси Height.</summary>
public sealed record SectionCoverage(BoundingBox Envelope, CoordinateAxis Height, bool Closed) : BuildExpectation;
