// Stand-in КОМПАС: геометрия — контур в XY (y — радиус), повёрнутый вокруг X от Y к Z на Angle, рад.
namespace Kompas.StandIn;

public sealed record Revolution(Frame Frame, Contour Contour, double Angle = 2 * Math.PI, bool Cut = false) : Piece(Frame, Cut)
{
    private bool Full => Angle > 2 * Math.PI - Eps;
    private Vec3 EndNormal => Frame.Dir(new(0, -Math.Sin(Angle), Math.Cos(Angle)));

    public override double Volume() => Angle * Contour.Moments.Y;

    public override Vec3 Centroid() => Centre(Contour.Moments.Xy, Contour.Moments.Y, Contour.Moments.Yy);

    public override double Depth(Vec3 point)
    {
        Vec3 l = Frame.Local(point);
        double rho = Math.Sqrt(l.Y * l.Y + l.Z * l.Z), d = Contour.Depth(l.X, rho), t = (Math.Atan2(l.Z, l.Y) + 2 * Math.PI) % (2 * Math.PI);
        return Full ? d : Math.Min(d, t <= Angle ? rho * Math.Min(t, Angle - t) : -rho * Math.Min(t - Angle, 2 * Math.PI - t));
    }

    public override (List<Face> Faces, List<Edge> Edges) Topology()
    {
        List<Face> faces = [];
        List<Edge> edges = [];
        var segs = Contour.Segments;
        int[] of = Faces();
        for (int j = 0, prev = segs.Count - 1; j < segs.Count; prev = j++)
        {
            if (of[j] < 0) continue;
            Segment s = segs[j];
            var g = s.Integrals();
            Vec3 centre = Centre(g.Xy, g.Y, g.Yy), point = R(s.At(0.5), Angle / 2), t = s.Tangent(0.5);
            faces.Add(s.IsArc ? new(Math.Abs(s.Centre.Y) < Eps ? FaceKind.Sphere : FaceKind.Torus, Angle * g.Y, centre, point, Frame.X, Frame.Point(s.Centre.X, 0, 0), s.Radius)
                : Math.Abs(s.A.X - s.B.X) < Eps ? new(FaceKind.Plane, Angle * g.Y, centre, point, Frame.X * Math.Sign(t.Y))
                : new(Math.Abs(s.A.Y - s.B.Y) < Eps ? FaceKind.Cylinder : FaceKind.Cone, Angle * g.Y, centre, point, Frame.X, Frame.Origin, s.At(0.5).Y));
            if (s.A.Y > Eps && of[prev] >= 0)
                edges.Add(CurveEdge(Segment.Arc(0, 0, s.A.Y, 0, Angle), new Frame(Frame.Point(s.A.X, 0, 0), Frame.Y, Frame.Z, Frame.X).Point, Frame.X,
                    of[prev], of[j], Turn(segs[prev].Tangent(1), s.Tangent(0))));
        }
        if (Full) return (faces, edges);
        Vec3 c = Contour.Moments.Centre, inner = Contour.Inner();
        int cap = faces.Count;
        faces.Add(new(FaceKind.Plane, Contour.Moments.Area, R(c, 0), R(inner, 0), -Frame.Z));
        faces.Add(new(FaceKind.Plane, Contour.Moments.Area, R(c, Angle), R(inner, Angle), EndNormal));
        for (int j = 0; j < segs.Count; j++)
        {
            if (of[j] < 0) edges.Add(CurveEdge(segs[j], v => R(v, 0), default, cap, cap + 1, Math.PI - Angle));
            else edges.AddRange([CurveEdge(segs[j], v => R(v, 0), Frame.Z, cap, of[j], Math.PI / 2), CurveEdge(segs[j], v => R(v, Angle), EndNormal, cap + 1, of[j], Math.PI / 2)]);
        }
        return (faces, edges);
    }

    public override IEnumerable<Triangle> Triangles()
    {
        int[] of = Faces();
        int steps = Math.Max(1, (int)Math.Ceiling(Angle / Segment.Step - Eps));
        for (int j = 0; j < of.Length; j++)
        {
            if (of[j] < 0) continue;
            Vec3[] v = [.. Contour.Segments[j].Points(), Contour.Segments[j].B];
            for (int i = 0; i + 1 < v.Length; i++)
                for (int k = 0; k < steps; k++)
                {
                    double t0 = Angle * k / steps, t1 = Angle * (k + 1) / steps;
                    if (v[i + 1].Y > Eps) yield return Tri(R(v[i], t0), R(v[i + 1], t0), R(v[i + 1], t1), of[j]);
                    if (v[i].Y > Eps) yield return Tri(R(v[i], t0), R(v[i + 1], t1), R(v[i], t1), of[j]);
                }
        }
        if (Full) yield break;
        var p = Contour.Polygon;
        int cap = of.Max() + 1;
        foreach (var (a, b, c) in Contour.Triangulate())
        {
            yield return Tri(R(p[a], 0), R(p[c], 0), R(p[b], 0), cap);
            yield return Tri(R(p[a], Angle), R(p[b], Angle), R(p[c], Angle), cap + 1);
        }
    }

    private int[] Faces()
    {
        int n = 0;
        return [.. Contour.Segments.Select(s => !s.IsArc && Math.Abs(s.A.Y) < Eps && Math.Abs(s.B.Y) < Eps ? -1 : n++)];
    }

    private Vec3 Centre(double xy, double y, double yy) => (yy / y / Angle) is var r ? Frame.Point(xy / y, r * Math.Sin(Angle), r * (1 - Math.Cos(Angle))) : default;

    private Vec3 R(Vec3 v, double t) => Frame.Point(v.X, v.Y * Math.Cos(t), v.Y * Math.Sin(t));
}
