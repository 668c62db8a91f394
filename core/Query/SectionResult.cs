using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Query;

/// <summary>Сечение: мм², моменты инерции, мм⁴, и сопротивления, мм³, по осям U, V плоскости.</summary>
public sealed record SectionResult(SectionRequest Request, double Area, (double X, double Y, double Z) Centroid, BoundingBox Box,
    double InertiaU, double InertiaV, double ModulusU, double ModulusV);
