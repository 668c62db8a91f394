// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — сетка треугольников (импорт STL).
namespace Kompas.StandIn;

/// <summary>Замкнутая сетка треугольников в своей системе; грани — группы треугольников одной плоскости.</summary>
public sealed record Mesh(Frame Frame, IReadOnlyList<Triangle> Facets, bool Cut = false) : Piece(Frame, Cut)
{
    public override double Volume() => Facets.Sum(t => t.A.Dot(t.B.Cross(t.C))) / 6;

    public override Vec3 Centroid() =>
        Frame.Point(Facets.Aggregate(default(Vec3), (s, t) => s + (t.A + t.B + t.C) * (t.A.Dot(t.B.Cross(t.C)) / 24)) / Volume());

    public override Box3 Box() => Triangles().Aggregate(Box3.Empty, (b, t) => b.Add(t.A).Add(t.B).Add(t.C));

    /// <summary>Сетку с другими кусками не сводят: точка считается вне её.</summary>
    public override double Depth(Vec3 point) => -1;

    public override IEnumerable<Triangle> Triangles()
    {
        int[] of = Planes().Of;
        return Facets.Select((t, i) => Tri(Frame.Point(t.A), Frame.Point(t.B), Frame.Point(t.C), of[i]));
    }

    public override (List<Face> Faces, List<Edge> Edges) Topology() => (Planes().Faces, []);

    /// <summary>Грани по плоскостям и грань каждого треугольника.</summary>
    private (List<Face> Faces, int[] Of) Planes()
    {
        var groups = Facets.Select((t, i) => (t, i))
            .GroupBy(x => (Math.Round(x.t.Normal().X, 6), Math.Round(x.t.Normal().Y, 6), Math.Round(x.t.Normal().Z, 6), Math.Round(x.t.Normal().Dot(x.t.A), 4)))
            .ToList();
        int[] of = new int[Facets.Count];
        List<Face> faces = [];
        foreach (var g in groups)
        {
            double area = g.Sum(x => x.t.Area());
            Vec3 centre = g.Aggregate(default(Vec3), (s, x) => s + (x.t.A + x.t.B + x.t.C) * (x.t.Area() / 3)) / area;
            Triangle first = g.First().t;
            foreach (var x in g) of[x.i] = faces.Count;
            faces.Add(new(FaceKind.Plane, area, Frame.Point(centre), Frame.Point((first.A + first.B + first.C) / 3),
                Frame.Dir(first.Normal())));
        }
        return (faces, of);
    }
}
