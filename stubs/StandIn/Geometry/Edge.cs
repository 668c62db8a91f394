// Stand-in КОМПАС: геометрия — ребро в мире (у окружности Start = End); Turn — угол между нормалями граней: + выпуклое, − вогнутое.
namespace Kompas.StandIn;

public sealed record Edge(EdgeKind Kind, Vec3 Start, Vec3 End, Vec3 Middle, double Length, int Face1, int Face2, double Turn,
    Vec3 Centre = default, Vec3 Axis = default, double Radius = 0)
{
    public IReadOnlyList<Vec3> Points()
    {
        if (Kind == EdgeKind.Line) return [Start, End];
        double sweep = Length / Radius;
        int n = Math.Max(2, (int)Math.Ceiling(sweep / Segment.Step - 1e-9));
        Vec3 v = Start - Centre, k = Axis.Unit();
        Vec3 At(double t, Vec3 axis) => Centre + v * Math.Cos(t) + axis.Cross(v) * Math.Sin(t);
        if ((At(sweep / 2, k) - Middle).Length() > (At(sweep / 2, -k) - Middle).Length()) k = -k;
        return [.. Enumerable.Range(0, n + 1).Select(i => At(sweep * i / n, k))];
    }
}
