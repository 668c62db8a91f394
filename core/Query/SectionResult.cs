using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Query;

/// <summary>
/// Свойства сечения: площадь, мм², центр тяжести, габарит, центральные моменты инерции, мм⁴,
/// и моменты сопротивления, мм³, по двум осям плоскости.
/// </summary>
public sealed record SectionResult(
    SectionRequest Request,
    double Area,
    (double X, double Y, double Z) Centroid,
    BoundingBox Box,
    double InertiaU,
    double InertiaV,
    double ModulusU,
    double ModulusV);
