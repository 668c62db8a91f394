// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — свойства сечения.
namespace Kompas.StandIn;

/// <summary>
/// Сечение плоскостью: площадь, мм², центр тяжести и габарит в мире; центральные моменты, мм⁴, около осей U (X плоскости)
/// и V (Y плоскости) и центробежный.
/// </summary>
public sealed record SectionProps(double Area, Vec3 Centre, Box3 Box, double InertiaU, double InertiaV, double ProductUV);
