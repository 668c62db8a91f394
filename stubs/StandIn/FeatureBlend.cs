// Stand-in КОМПАС: скругление и фаска.
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.StandIn;

public sealed partial class FeatureBlend : FeatureOperation
{
    /// <summary>
    /// Only straight edges between two planar faces, and circular edges bordering a planar face,
    /// are handled here. Concave edges also fail, and a chamfer uses its first length for both
    /// legs. КОМПАС rounds concave and curved edges and takes a second chamfer length.
    /// </summary>
    protected override void Make(Model3D model)
    {
        double r = Positive(Kind == o3d_fillet ? "Радиус" : "Длина 1");
        var edges = model.Edges;
        List<(Body, Piece)> cuts = [];
        foreach (FeatureRef at in Refs)
        {
            (Body body, Edge e) = at.Index is { } i
                ? i >= 0 && i < edges.Count ? edges[i] : throw Fail($"Нет ребра [{i}] (рёбер: {edges.Count}).")
                : EdgeAt(edges, V(at.Point!));
            Face[] faces = [body.Faces()[e.Face1], body.Faces()[e.Face2]];
            if (e.Turn <= Tol) throw Fail($"Ребро от {At(e.Start)} не выпуклое: уголка для {(Kind == o3d_fillet ? "скругления" : "фаски")} нет.");
            if (e.Kind == EdgeKind.Line && faces.All(f => f.Kind == FaceKind.Plane))
            {
                Frame f = Frame.Of(e.Start, -faces[0].Direction, -faces[1].Direction);
                cuts.Add((body, new Prism(f.Z.Dot(e.End - e.Start) < 0 ? f with { Origin = e.End } : f, Corner(0, 1, r), e.Length, true)));
                continue;
            }
            if (e.Kind != EdgeKind.Circle || faces.FirstOrDefault(f => f.Kind == FaceKind.Plane) is not { } cap || faces.All(f => f.Kind == FaceKind.Plane))
                throw Fail($"Ребро от {At(e.Start)}: stand-in обрабатывает лишь прямые рёбра плоских граней и окружности торцов.");
            Vec3 u = -cap.Direction.Unit(), rho = (e.Start - e.Centre).Unit();
            int s = Inside(body, e.Start + u * 1e-3 - rho * 1e-3) ? -1 : 1;
            if (s < 0 && r > e.Radius - Tol) throw Fail($"Размер {r} не меньше радиуса ребра {e.Radius}.");
            cuts.Add((body, new Revolution(new Frame(e.Centre, u, rho, u.Cross(rho)), Corner(e.Radius, s, r), 2 * Math.PI, true)));
        }
        cuts.ForEach(c => Put(c.Item1, c.Item2));
    }

    private Contour Corner(double y0, int s, double r) => new([Segment.Line(0, y0, r, y0), Kind == o3d_fillet
        ? Segment.Arc(r, y0 + s * r, r, -s * Math.PI / 2, -s * Math.PI / 2) : Segment.Line(r, y0, 0, y0 + s * r), Segment.Line(0, y0 + s * r, 0, y0)]);

    private static (Body, Edge) EdgeAt(IReadOnlyList<(Body Body, Edge Edge)> edges, Vec3 p) =>
        edges.Select(x => (x, d: Distance(x.Edge, p))).Where(x => x.d < 0.01).OrderBy(x => x.d).Select(x => x.x).FirstOrDefault() is { Edge: not null } hit
            ? hit : throw Fail($"В точке {At(p)} нет ребра.");

    private static double Distance(Edge e, Vec3 p)
    {
        Vec3 d = e.End - e.Start, n = e.Axis.Unit(), r = p - e.Centre;
        double h = n.Dot(r);
        return e.Kind == EdgeKind.Line ? (p - (e.Start + d * Math.Clamp((p - e.Start).Dot(d) / d.Dot(d), 0, 1))).Length()
            : Math.Sqrt(h * h + Math.Pow((r - n * h).Length() - e.Radius, 2));
    }
}
