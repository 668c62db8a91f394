// Stand-in КОМПАС: геометрия — контур в XY системы, выдавленный по Z от 0 до Height; грани: 0 низ, 1 верх, 2+i бок элемента i.
namespace Kompas.StandIn;

public sealed record Prism(Frame Frame, Contour Contour, double Height, bool Cut = false) : Piece(Frame, Cut)
{
    public override double Volume() => Contour.Moments.Area * Height;
    public override Vec3 Centroid() => P(Contour.Moments.Centre, Height / 2);

    public override double Depth(Vec3 point)
    {
        Vec3 l = Frame.Local(point);
        return Math.Min(Contour.Depth(l.X, l.Y), Math.Min(l.Z, Height - l.Z));
    }

    public override (List<Face> Faces, List<Edge> Edges) Topology()
    {
        Vec3 c = Contour.Moments.Centre, inner = Contour.Inner();
        double a = Contour.Moments.Area, h = Height;
        List<Face> faces = [new(FaceKind.Plane, a, P(c, 0), P(inner, 0), -Frame.Z), new(FaceKind.Plane, a, P(c, h), P(inner, h), Frame.Z)];
        List<Edge> edges = [];
        var segs = Contour.Segments;
        for (int i = 0, n = segs.Count, prev = n - 1; i < n; prev = i++)
        {
            Segment s = segs[i];
            var g = s.Integrals();
            Vec3 centre = P(new(g.X / g.L, g.Y / g.L, 0), h / 2), point = P(s.At(0.5), h / 2), t = s.Tangent(0.5);
            faces.Add(s.IsArc ? new(FaceKind.Cylinder, g.L * h, centre, point, Frame.Z, P(s.Centre, 0), s.Radius)
                : new(FaceKind.Plane, g.L * h, centre, point, Frame.Dir(new(t.Y, -t.X, 0))));
            edges.Add(CurveEdge(s, v => P(v, 0), Frame.Z, 0, 2 + i, Math.PI / 2));
            edges.Add(CurveEdge(s, v => P(v, h), Frame.Z, 1, 2 + i, Math.PI / 2));
            if (n > 1)
                edges.Add(CurveEdge(new(s.A with { Z = 0 }, s.A with { Z = h }), Frame.Point, default, 2 + prev, 2 + i, Turn(segs[prev].Tangent(1), s.Tangent(0))));
        }
        return (faces, edges);
    }

    public override IEnumerable<Triangle> Triangles()
    {
        var p = Contour.Polygon;
        foreach (var (a, b, c) in Contour.Triangulate())
        {
            yield return Tri(P(p[a], 0), P(p[c], 0), P(p[b], 0), 0);
            yield return Tri(P(p[a], Height), P(p[b], Height), P(p[c], Height), 1);
        }
        int face = 2;
        foreach (Segment s in Contour.Segments)
        {
            Vec3[] v = [.. s.Points(), s.B];
            for (int i = 0; i + 1 < v.Length; i++)
            {
                yield return Tri(P(v[i], 0), P(v[i + 1], 0), P(v[i + 1], Height), face);
                yield return Tri(P(v[i], 0), P(v[i + 1], Height), P(v[i], Height), face);
            }
            face++;
        }
    }

    private Vec3 P(Vec3 v, double z) => Frame.Point(v.X, v.Y, z);
}
