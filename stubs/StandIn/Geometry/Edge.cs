// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — ребро тела.
namespace Kompas.StandIn;

/// <summary>
/// Ребро в мировых координатах: концы (у окружности совпадают), середина; у окружности и дуги — центр, ось, радиус.
/// Face1/Face2 — смежные грани; Turn — угол между их нормалями, рад: + выпуклое, − вогнутое, 0 — гладкое.
/// </summary>
public sealed record Edge(EdgeKind Kind, Vec3 Start, Vec3 End, Vec3 Middle, double Length, int Face1, int Face2, double Turn,
    Vec3 Centre = default, Vec3 Axis = default, double Radius = 0)
{
    /// <summary>Ломаная ребра от начала к концу; дуги — с шагом <see cref="Segment.Step"/>.</summary>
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
