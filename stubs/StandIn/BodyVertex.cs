// Stand-in КОМПАС (не КОМПАС): вершина тела для KompasAPI7.
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Вершина тела.</summary>
public sealed record BodyVertex(Vec3 At) : IVertex7
{
    public double[] Point => BodyFace.Xyz(At);
}
