// Stand-in КОМПАС: геометрия — грань в мире: Direction — внешняя нормаль плоской, у прочих ось (Origin — точка оси); Point — точка на самой грани.
namespace Kompas.StandIn;

public sealed record Face(FaceKind Kind, double Area, Vec3 Centre, Vec3 Point, Vec3 Direction, Vec3 Origin = default, double Radius = 0)
{
    public int Piece { get; init; }
    public IReadOnlyList<int> Edges { get; init; } = [];
}
