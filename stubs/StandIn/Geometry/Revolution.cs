// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — тело вращения контура.
namespace Kompas.StandIn;

/// <summary>Контур в плоскости XY системы (y ≥ 0 — радиус), повёрнутый вокруг её оси X от Y к Z на угол Angle, рад.</summary>
public sealed record Revolution(Frame Frame, Contour Contour, double Angle = 2 * Math.PI, bool Cut = false) : Piece(Frame, Cut)
{
    private bool Full => Angle > 2 * Math.PI - Eps;

    public override double Volume() => Angle * Contour.Moments.Y;

    public override Vec3 Centroid()
    {
        Moments m = Contour.Moments;
        double r = m.Yy / (Angle * m.Y);
        return Frame.Point(m.Xy / m.Y, r * Math.Sin(Angle), r * (1 - Math.Cos(Angle)));
    }

    public override Box3 Box() => BoxOf(a => Contour.Max(a.X, Reach(a.Y, a.Z)));

    public override double Depth(Vec3 point)
    {
        Vec3 l = Frame.Local(point);
        double rho = Math.Sqrt(l.Y * l.Y + l.Z * l.Z), d = Contour.Depth(l.X, rho), t = Angle360(Math.Atan2(l.Z, l.Y));
        return Full ? d : Math.Min(d, t <= Angle ? rho * Math.Min(t, Angle - t) : -rho * Math.Min(t - Angle, 2 * Math.PI - t));
    }

    public override (List<Face> Faces, List<Edge> Edges) Topology()
    {
        List<Face> faces = [];
        List<Edge> edges = [];
        var segs = Contour.Segments;
        int[] of = Faces();
        for (int j = 0; j < segs.Count; j++)
        {
            if (of[j] < 0) continue;
            Segment s = segs[j];
            var g = s.Integrals();
            double r = g.Yy / g.Y / Angle;
            Vec3 centre = Frame.Point(g.Xy / g.Y, r * Math.Sin(Angle), r * (1 - Math.Cos(Angle)));
            Vec3 point = R(s.At(0.5), Angle / 2), t = s.Tangent(0.5), axis = Frame.Point(s.Centre.X, 0, 0);
            bool flat = Math.Abs(s.A.X - s.B.X) < Eps, round = Math.Abs(s.A.Y - s.B.Y) < Eps;
            faces.Add(s.IsArc ? new(Math.Abs(s.Centre.Y) < Eps ? FaceKind.Sphere : FaceKind.Torus, Angle * g.Y, centre, point, Frame.X, axis, s.Radius)
                : flat ? new(FaceKind.Plane, Angle * g.Y, centre, point, Frame.X * Math.Sign(t.Y))
                : new(round ? FaceKind.Cylinder : FaceKind.Cone, Angle * g.Y, centre, point, Frame.X, Frame.Origin, s.At(0.5).Y));
            int prev = (j + segs.Count - 1) % segs.Count;
            if (s.A.Y > Eps && of[prev] >= 0)
            {
                Frame ring = new(Frame.Point(s.A.X, 0, 0), Frame.Y, Frame.Z, Frame.X);
                edges.Add(CurveEdge(Segment.Arc(0, 0, s.A.Y, 0, Angle), ring.Point, Frame.X, of[prev], of[j],
                    Turn(segs[prev].Tangent(1), s.Tangent(0))));
            }
        }
        if (!Full)
        {
            Vec3 c = Contour.Moments.Centre, inner = Contour.Inner();
            int cap = faces.Count;
            faces.Add(new(FaceKind.Plane, Contour.Moments.Area, R(c, 0), R(inner, 0), -Frame.Z));
            faces.Add(new(FaceKind.Plane, Contour.Moments.Area, R(c, Angle), R(inner, Angle), Frame.Dir(new(0, -Math.Sin(Angle), Math.Cos(Angle)))));
            for (int j = 0; j < segs.Count; j++)
            {
                if (of[j] < 0)
                {
                    edges.Add(CurveEdge(segs[j], v => R(v, 0), default, cap, cap + 1, Math.PI - Angle));
                    continue;
                }
                edges.Add(CurveEdge(segs[j], v => R(v, 0), Frame.Z, cap, of[j], Math.PI / 2));
                edges.Add(CurveEdge(segs[j], v => R(v, Angle), Frame.Dir(new(0, -Math.Sin(Angle), Math.Cos(Angle))), cap + 1, of[j], Math.PI / 2));
            }
        }
        return (faces, edges);
    }

    public override IEnumerable<Triangle> Triangles()
    {
        int[] of = Faces();
        int steps = Math.Max(1, (int)Math.Ceiling(Angle / Segment.Step - 1e-9));
        for (int j = 0; j < of.Length; j++)
        {
            if (of[j] < 0) continue;
            Segment s = Contour.Segments[j];
            Vec3[] v = [.. s.Points(), s.B];
            for (int i = 0; i + 1 < v.Length; i++)
            {
                for (int k = 0; k < steps; k++)
                {
                    double t0 = Angle * k / steps, t1 = Angle * (k + 1) / steps;
                    Vec3 a = R(v[i], t0), b = R(v[i + 1], t0), c = R(v[i + 1], t1), d = R(v[i], t1);
                    if (v[i + 1].Y > Eps) yield return Tri(a, b, c, of[j]);
                    if (v[i].Y > Eps) yield return Tri(a, c, d, of[j]);
                }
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

    /// <summary>Сечение поперёк оси полного тела — кольца; прочие — по треугольникам.</summary>
    public override (Moments Moments, Box3 Box) Section(Frame plane)
    {
        if (!Full || Math.Abs(plane.Z.Dot(Frame.X)) < 1 - Eps) return base.Section(plane);
        double x = Frame.Local(plane.Origin).X;
        // a plane through a vertex is nudged off it: the crossings then pair up
        if (Contour.Segments.Any(s => Math.Abs(s.A.X - x) < Eps)) x += 2 * Eps;
        double[] ys = [.. Contour.Segments.SelectMany(s => s.CrossingsAt(x)).Order()];
        Vec3 c = Flat(plane.Local(Frame.Point(x, 0, 0)));
        Moments m = default;
        for (int i = 0; i + 1 < ys.Length; i += 2)
        {
            m += Moments.Sector(c, ys[i + 1], 0, 2 * Math.PI) + Moments.Sector(c, ys[i], 0, 2 * Math.PI) * -1;
        }
        if (ys.Length < 2) return (m, Box3.Empty);
        Vec3 reach = new(ys[^1], ys[^1], 0);
        return (m, Box3.Empty.Add(plane.Point(c - reach)).Add(plane.Point(c + reach)));
    }

    /// <summary>Индекс грани каждого элемента контура; −1 — элемент лежит на оси.</summary>
    private int[] Faces()
    {
        int n = 0;
        return [.. Contour.Segments.Select(s => !s.IsArc && Math.Abs(s.A.Y) < Eps && Math.Abs(s.B.Y) < Eps ? -1 : n++)];
    }

    private Vec3 R(Vec3 v, double t) => Frame.Point(v.X, v.Y * Math.Cos(t), v.Y * Math.Sin(t));

    /// <summary>Наибольшее b·cos t + c·sin t при t от 0 до Angle.</summary>
    private double Reach(double b, double c)
    {
        double m = Math.Max(b, b * Math.Cos(Angle) + c * Math.Sin(Angle));
        return Angle360(Math.Atan2(c, b)) <= Angle ? Math.Sqrt(b * b + c * c) : m;
    }

    private static double Angle360(double t) => t < 0 ? t + 2 * Math.PI : t;
}
