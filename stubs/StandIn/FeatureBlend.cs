// Stand-in КОМПАС: скругление и фаска рёбер, не сам КОМПАС.
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.StandIn;

/// <summary>
/// Скругление («Радиус») или фаска («Длина 1») выпуклых рёбер: прямого между плоскими гранями — вырез-призма уголка
/// вдоль ребра; окружности на торце цилиндра — вырез-тело вращения уголка.
/// </summary>
public sealed partial class FeatureBlend : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        double r = Positive(Kind == o3d_fillet ? "Радиус" : "Длина 1");
        var edges = model.Edges;
        List<(Body, Piece)> cuts = [];
        foreach (FeatureRef at in Refs)
        {
            (Body body, Edge e) = at.Index is { } i
                ? i >= 0 && i < edges.Count ? edges[i] : throw new InvalidOperationException($"Нет ребра [{i}] (рёбер: {edges.Count}).")
                : EdgeAt(edges, new Vec3(at.Point![0], at.Point[1], at.Point[2]));
            Face[] faces = [body.Faces()[e.Face1], body.Faces()[e.Face2]];
            if (e.Turn <= Tol)
                throw new InvalidOperationException($"Ребро от {At(e.Start)} не выпуклое: уголка для {Kinds()} нет.");
            cuts.Add((body, e.Kind == EdgeKind.Line && faces.All(f => f.Kind == FaceKind.Plane)
                ? Straight(e, -faces[0].Direction.Unit(), -faces[1].Direction.Unit(), r)
                : Round(body, e, faces, r)));
        }
        cuts.ForEach(c => Put(c.Item1, c.Item2));
    }

    private Prism Straight(Edge e, Vec3 u, Vec3 w, double r)
    {
        Frame f = Frame.Of(e.Start, u, w);
        if (f.Z.Dot(e.End - e.Start) < 0)
            f = f with { Origin = e.End };
        return new Prism(f, Corner(0, 1, r), e.Length, true);
    }

    /// <summary>Окружность на торце: ось — Axis ребра, материал — под торцом и внутри (вал) либо снаружи (отверстие).</summary>
    private Revolution Round(Body body, Edge e, Face[] faces, double r)
    {
        if (e.Kind != EdgeKind.Circle || faces.FirstOrDefault(f => f.Kind == FaceKind.Plane) is not { } cap
            || faces.All(f => f.Kind == FaceKind.Plane))
            throw new InvalidOperationException($"Ребро от {At(e.Start)}: stand-in скругляет и снимает фаску только у прямых рёбер между плоскими гранями и окружностей на торце тела вращения.");
        Vec3 u = -cap.Direction.Unit(), rho = (e.Start - e.Centre).Unit();
        int s = Inside(body, e.Start + u * 1e-3 - rho * 1e-3) ? -1 : 1;
        if (s < 0 && r > e.Radius - Tol)
            throw new InvalidOperationException(FormattableString.Invariant($"Размер {r} не меньше радиуса ребра {e.Radius}."));
        return new Revolution(new Frame(e.Centre, u, rho, u.Cross(rho)), Corner(e.Radius, s, r), 2 * Math.PI, true);
    }

    /// <summary>Уголок у вершины (0, y0): вдоль X и вдоль Y в сторону s; скругление — без четверти круга.</summary>
    private Contour Corner(double y0, int s, double r) => new(Kind == o3d_fillet
        ?
        [
            Segment.Line(0, y0, r, y0), Segment.Arc(r, y0 + s * r, r, -s * Math.PI / 2, -s * Math.PI / 2),
            Segment.Line(0, y0 + s * r, 0, y0),
        ]
        : [Segment.Line(0, y0, r, y0), Segment.Line(r, y0, 0, y0 + s * r), Segment.Line(0, y0 + s * r, 0, y0)]);

    private string Kinds() => Kind == o3d_fillet ? "скругления" : "фаски";

    /// <summary>Ребро, на котором лежит точка (допуск 0.01 мм).</summary>
    private static (Body, Edge) EdgeAt(IReadOnlyList<(Body Body, Edge Edge)> edges, Vec3 p) =>
        edges.Select(x => (x, d: Distance(x.Edge, p))).Where(x => x.d < 0.01).OrderBy(x => x.d).Select(x => x.x).FirstOrDefault() is { Edge: not null } hit
            ? hit : throw new InvalidOperationException($"В точке {At(p)} нет ребра.");

    private static double Distance(Edge e, Vec3 p)
    {
        if (e.Kind == EdgeKind.Line)
        {
            Vec3 d = e.End - e.Start;
            return (p - (e.Start + d * Math.Clamp((p - e.Start).Dot(d) / d.Dot(d), 0, 1))).Length();
        }
        Vec3 n = e.Axis.Unit(), r = p - e.Centre;
        double h = n.Dot(r);
        return Math.Sqrt(h * h + Math.Pow((r - n * h).Length() - e.Radius, 2));
    }
}
