// Stand-in КОМПАС: геометрия — простой кусок тела в своей системе; Cut — вычитается, пересечения не разрешаются.
using System.Text.Json.Serialization;

namespace Kompas.StandIn;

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
    public abstract double Depth(Vec3 point);
    public abstract IEnumerable<Triangle> Triangles();
    public abstract (List<Face> Faces, List<Edge> Edges) Topology();
    public Box3 Box() => Triangles().Aggregate(Box3.Empty, (b, t) => b.Add(t.A).Add(t.B).Add(t.C));

    public static Prism Block(Frame frame, double length, double width, double height, bool cut = false) => new(frame,
        new([Segment.Line(0, 0, length, 0), Segment.Line(length, 0, length, width), Segment.Line(length, width, 0, width), Segment.Line(0, width, 0, 0)]), height, cut);

    public static Prism Cylinder(Frame frame, double radius, double height, bool cut = false) => new(frame, new([Segment.Circle(0, 0, radius)]), height, cut);

    public static Revolution Cone(Frame frame, double radius1, double radius2, double height, bool cut = false) =>
        new(new(frame.Origin, frame.Z, frame.X, frame.Y), new([Segment.Line(0, 0, height, 0), .. radius2 > 0 ? [Segment.Line(height, 0, height, radius2)] : new Segment[0],
            Segment.Line(height, radius2, 0, radius1), Segment.Line(0, radius1, 0, 0)]), 2 * Math.PI, cut);

    public static Revolution Sphere(Frame frame, double radius, bool cut = false) =>
        new(frame, new([Segment.Arc(0, 0, radius, 0, Math.PI), Segment.Line(-radius, 0, radius, 0)]), 2 * Math.PI, cut);

    public (Moments Moments, Box3 Box) Section(Frame plane)
    {
        Moments m = default;
        Box3 box = Box3.Empty;
        foreach (Triangle t in Triangles())
        {
            Vec3[] v = [t.A, t.B, t.C];
            double[] d = [.. v.Select(p => plane.Local(p).Z is var z && Math.Abs(z) < Eps ? 0 : z)];
            Vec3[] cut = [.. Enumerable.Range(0, 3).Where(i => (d[i] < 0) != (d[(i + 1) % 3] < 0)).Select(i => v[i] + (v[(i + 1) % 3] - v[i]) * (d[i] / (d[i] - d[(i + 1) % 3])))];
            if (cut.Length != 2) continue;
            Vec3 p = plane.Local(cut[0]) with { Z = 0 }, q = plane.Local(cut[1]) with { Z = 0 };
            m += (q - p).Dot(plane.LocalDir(plane.Z.Cross(t.Normal()))) < 0 ? Moments.Fan(q, p) : Moments.Fan(p, q);
            box = box.Add(cut[0]).Add(cut[1]);
        }
        return (m, box);
    }

    protected Triangle Tri(Vec3 a, Vec3 b, Vec3 c, int face) => Frame.Right ? new(a, b, c, face) : new(a, c, b, face);

    protected static double Turn(Vec3 d1, Vec3 d2) => Math.Atan2(d1.X * d2.Y - d1.Y * d2.X, d1.Dot(d2));

    protected static Edge CurveEdge(Segment s, Func<Vec3, Vec3> map, Vec3 axis, int face1, int face2, double turn) => s.IsArc
        ? new(Math.Abs(s.Sweep) > 2 * Math.PI - Eps ? EdgeKind.Circle : EdgeKind.Arc, map(s.A), map(s.B), map(s.At(0.5)), s.Length,
            face1, face2, turn, map(s.Centre), axis, s.Radius)
        : new(EdgeKind.Line, map(s.A), map(s.B), map(s.At(0.5)), s.Length, face1, face2, turn);
}
