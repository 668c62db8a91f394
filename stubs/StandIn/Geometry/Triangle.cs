// Stand-in КОМПАС: геометрия — треугольник.
namespace Kompas.StandIn;

public sealed record Triangle(Vec3 A, Vec3 B, Vec3 C, int Face = -1)
{
    public Vec3 Normal() => (B - A).Cross(C - A).Unit();
    public double Area() => (B - A).Cross(C - A).Length() / 2;
}
