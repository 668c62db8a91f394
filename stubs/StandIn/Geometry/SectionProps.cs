// Stand-in КОМПАС: геометрия — сечение.
namespace Kompas.StandIn;

public sealed record SectionProps(double Area, Vec3 Centre, Box3 Box, double InertiaU, double InertiaV, double ProductUV);
