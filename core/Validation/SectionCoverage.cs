using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Validation;

/// <summary>Тело по сечениям должно заполнить огибающую габаритов сечений вдоль оси <paramref name="Height"/>.</summary>
public sealed record SectionCoverage(BoundingBox Envelope, CoordinateAxis Height, bool Closed) : BuildExpectation;
