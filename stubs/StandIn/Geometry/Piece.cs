// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — простой кусок тела.
using System.Text.Json.Serialization;

namespace Kompas.StandIn;

/// <summary>Простое тело в своей системе координат; Cut — вычитается из тела. Пересечения кусков не разрешаются.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "piece")]
[JsonDerivedType(typeof(Prism), "prism")]
[JsonDerivedType(typeof(Revolution), "revolution")]
[JsonDerivedType(typeof(Mesh), "mesh")]
public abstract record Piece(Frame Frame, bool Cut)
{
    protected const double Eps = 1e-9;

    public double Sign() => Cut ? -1 : 1;
    public abstract double Volume();
    public abstract Vec3 Centroid();
    public abstract Box3 Box();

    /// <summary>Насколько точка внутри куска: + внутри, − снаружи, около 0 — на границе.</summary>
    public abstract double Depth(Vec3 point);

    /// <summary>Треугольники поверхности куска наружу; Face — индекс грани в <see cref="Topology"/>.</summary>
    public abstract IEnumerable<Triangle> Triangles();

    /// <summary>Грани и рёбра куска в мире; Face1/Face2 рёбер — индексы в списке граней куска.</summary>
    public abstract (List<Face> Faces, List<Edge> Edges) Topology();

    /// <summary>Брусок от начала системы до (length, width, height).</summary>
    public static Prism Block(Frame frame, double length, double width, double height, bool cut = false) =>
        new(frame, Contour.Rectangle(0, 0, length, width), height, cut);

    /// <summary>Цилиндр с центром основания в начале и осью Z.</summary>
    public static Prism Cylinder(Frame frame, double radius, double height, bool cut = false) =>
        new(frame, new([Segment.Circle(0, 0, radius)]), height, cut);

    /// <summary>Конус (усечённый при radius2 &gt; 0) с центром основания в начале и осью Z.</summary>
    public static Revolution Cone(Frame frame, double radius1, double radius2, double height, bool cut = false)
    {
        List<Segment> s = [Segment.Line(0, 0, height, 0)];
        if (radius2 > 0) s.Add(Segment.Line(height, 0, height, radius2));
        s.Add(Segment.Line(height, radius2, 0, radius1));
        s.Add(Segment.Line(0, radius1, 0, 0));
        return new(new(frame.Origin, frame.Z, frame.X, frame.Y), new(s), 2 * Math.PI, cut);
    }

    /// <summary>Шар с центром в начале.</summary>
    public static Revolution Sphere(Frame frame, double radius, bool cut = false) =>
        new(frame, new([Segment.Arc(0, 0, radius, 0, Math.PI), Segment.Line(-radius, 0, radius, 0)]), 2 * Math.PI, cut);

    /// <summary>Сечение плоскостью XY системы plane: интегралы в её координатах и габарит в мире.</summary>
    public virtual (Moments Moments, Box3 Box) Section(Frame plane)
    {
        Moments m = default;
        Box3 box = Box3.Empty;
        foreach (Triangle t in Triangles())
        {
            Vec3[] v = [t.A, t.B, t.C];
            // points on the plane within rounding count as lying on it, so neighbouring triangles agree
            double[] d = [.. v.Select(p => plane.Local(p).Z is var z && Math.Abs(z) < Eps ? 0 : z)];
            List<Vec3> cut = [];
            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3;
                if ((d[i] < 0) != (d[j] < 0)) cut.Add(v[i] + (v[j] - v[i]) * (d[i] / (d[i] - d[j])));
            }
            if (cut.Count != 2) continue;
            Vec3 p = Flat(plane.Local(cut[0])), q = Flat(plane.Local(cut[1]));
            // the material lies left of the section's boundary: its direction is (plane normal) × (outward normal)
            if ((q - p).Dot(plane.LocalDir(plane.Z.Cross(t.Normal()))) < 0) (p, q) = (q, p);
            m += Moments.Fan(p, q);
            box = box.Add(cut[0]).Add(cut[1]);
        }
        return (m, box);
    }

    protected static Vec3 Flat(Vec3 v) => v with { Z = 0 };

    /// <summary>Треугольник с обходом, исправленным для левой системы (после зеркала).</summary>
    protected Triangle Tri(Vec3 a, Vec3 b, Vec3 c, int face) => Frame.Right ? new(a, b, c, face) : new(a, c, b, face);

    /// <summary>Угол поворота касательной контура в вершине: + налево (выпукло при обходе против часовой).</summary>
    protected static double Turn(Vec3 d1, Vec3 d2) => Math.Atan2(d1.X * d2.Y - d1.Y * d2.X, d1.Dot(d2));

    /// <summary>Ребро по элементу контура, переведённому в мир отображением map; axis — ось окружности.</summary>
    protected static Edge CurveEdge(Segment s, Func<Vec3, Vec3> map, Vec3 axis, int face1, int face2, double turn) => s.IsArc
        ? new(Math.Abs(s.Sweep) > 2 * Math.PI - 1e-9 ? EdgeKind.Circle : EdgeKind.Arc, map(s.A), map(s.B), map(s.At(0.5)), s.Length,
            face1, face2, turn, map(s.Centre), axis, s.Radius)
        : new(EdgeKind.Line, map(s.A), map(s.B), map(s.At(0.5)), s.Length, face1, face2, turn);

    /// <summary>Габарит по наибольшим значениям линейных функций: max(a) — наибольшее a·p по куску в локальных координатах.</summary>
    protected Box3 BoxOf(Func<Vec3, double> max)
    {
        double[] lo = new double[3], hi = new double[3];
        for (int k = 0; k < 3; k++)
        {
            Vec3 a = new(Frame.X[k], Frame.Y[k], Frame.Z[k]);
            hi[k] = Frame.Origin[k] + max(a);
            lo[k] = Frame.Origin[k] - max(-a);
        }
        return new(new(lo[0], lo[1], lo[2]), new(hi[0], hi[1], hi[2]));
    }
}
