// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — треугольник разбиения.
namespace Kompas.StandIn;

/// <summary>Треугольник с обходом против часовой снаружи тела; Face — индекс грани в теле (−1 — вне граней).</summary>
public sealed record Triangle(Vec3 A, Vec3 B, Vec3 C, int Face = -1)
{
    public Vec3 Normal() => (B - A).Cross(C - A).Unit();
    public double Area() => (B - A).Cross(C - A).Length() / 2;
}
