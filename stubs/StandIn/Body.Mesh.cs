// Stand-in КОМПАС (не КОМПАС): сетка тела для обмена и превью.
namespace Kompas.StandIn;

public sealed partial class Body
{
    public double[] GetTessellation() => [.. Triangles().SelectMany(t => new[] { t.A, t.B, t.C, t.Normal() }).SelectMany(p => new[] { p.X, p.Y, p.Z })];
}
