// Stand-in КОМПАС: геометрия — сетка треугольников.
namespace Kompas.StandIn;

public sealed record Mesh(Frame Frame, IReadOnlyList<Triangle> Facets, bool Cut = false) : Piece(Frame, Cut)
{
    public override double Volume() => Facets.Sum(t => t.A.Dot(t.B.Cross(t.C))) / 6;

    public override Vec3 Centroid() => Frame.Point(Facets.Aggregate(default(Vec3), (s, t) => s + (t.A + t.B + t.C) * (t.A.Dot(t.B.Cross(t.C)) / 24)) / Volume());

    public override double Depth(Vec3 point) => -1;

    public override IEnumerable<Triangle> Triangles()
    {
        int[] of = Planes().Of;
        return Facets.Select((t, i) => Tri(Frame.Point(t.A), Frame.Point(t.B), Frame.Point(t.C), of[i]));
    }

    public override (List<Face> Faces, List<Edge> Edges) Topology() => (Planes().Faces, []);

    private (List<Face> Faces, int[] Of) Planes()
    {
        int[] of = new int[Facets.Count];
        List<Face> faces = [];
        foreach (var g in Facets.Select((t, i) => (t, i, n: t.Normal())).GroupBy(x => (Math.Round(x.n.X, 6), Math.Round(x.n.Y, 6), Math.Round(x.n.Z, 6), Math.Round(x.n.Dot(x.t.A), 4))))
        {
            double area = g.Sum(x => x.t.Area());
            Triangle first = g.First().t;
            foreach (var x in g) of[x.i] = faces.Count;
            faces.Add(new(FaceKind.Plane, area, Frame.Point(g.Aggregate(default(Vec3), (s, x) => s + (x.t.A + x.t.B + x.t.C) * (x.t.Area() / 3)) / area),
                Frame.Point((first.A + first.B + first.C) / 3), Frame.Dir(first.Normal())));
        }
        return (faces, of);
    }
}
