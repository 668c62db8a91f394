// Stand-in КОМПАС: геометрия — расстояния и углы между точками, отрезками и треугольниками; плоскость и ось — очень большие.
namespace Kompas.StandIn;

public sealed class Proximity
{
    private const double Far = 1e6;
    public List<Vec3> Points { get; } = [];
    public List<(Vec3 A, Vec3 B)> Segments { get; } = [];
    public List<Triangle> Triangles { get; } = [];
    public Vec3? Line { get; init; }
    public Vec3? Normal { get; init; }

    public static Proximity Point(Vec3 p) => new() { Points = { p } };

    public static Proximity Axis(Vec3 origin, Vec3 direction) => new Proximity { Line = direction }.Polyline([origin - direction * Far, origin + direction * Far]);

    public static Proximity Plane(Frame f) =>
        new Proximity { Normal = f.Z }.Mesh([new(f.Point(-Far, -Far), f.Point(Far, -Far), f.Point(Far, Far)), new(f.Point(-Far, -Far), f.Point(Far, Far), f.Point(-Far, Far))]);

    public Proximity Mesh(IEnumerable<Triangle> triangles)
    {
        foreach (Triangle t in triangles)
        {
            Triangles.Add(t);
            Polyline([t.A, t.B, t.C, t.A]);
        }
        return this;
    }

    public Proximity Polyline(IReadOnlyList<Vec3> points)
    {
        Points.AddRange(points);
        for (int i = 0; i + 1 < points.Count; i++) Segments.Add((points[i], points[i + 1]));
        return this;
    }

    public (double Distance, Vec3 P, Vec3 Q) Nearest(Proximity other)
    {
        var theirs = other.Segments.Distinct().ToList();
        return Points.Distinct().SelectMany(p => other.Closest(p).Select(q => (p, q)))
            .Concat(other.Points.Distinct().SelectMany(q => Closest(q).Select(p => (p, q))))
            .Concat(Segments.Distinct().SelectMany(s => theirs.Select(t => SegmentSegment(s.A, s.B, t.A, t.B))))
            .Concat(Pierce(other)).Concat(other.Pierce(this))
            .Select(x => ((x.Item1 - x.Item2).Length(), x.Item1, x.Item2)).MinBy(x => x.Item1);
    }

    public double? Angle(Proximity other)
    {
        double Deg(Vec3 a, Vec3 b) => Math.Acos(Math.Clamp(Math.Abs(a.Unit().Dot(b.Unit())), 0, 1)) * 180 / Math.PI;
        return (Line, Normal, other.Line, other.Normal) switch
        {
            ({ } u, _, { } v, _) => Deg(u, v),
            (_, { } n, _, { } m) => Deg(n, m),
            ({ } u, _, _, { } m) => 90 - Deg(u, m),
            (_, { } n, { } v, _) => 90 - Deg(n, v),
            _ => null,
        };
    }

    private IEnumerable<Vec3> Closest(Vec3 p) => Points.Concat(Segments.Select(s => OnSegment(p, s.A, s.B))).Concat(Triangles
        .Select(t => (t, n: (t.B - t.A).Cross(t.C - t.A))).Select(x => (x.t, x.n, q: p - x.n * ((p - x.t.A).Dot(x.n) / x.n.Dot(x.n))))
        .Where(x => Inside(x.q, x.t, x.n)).Select(x => x.q));

    // Точки, где мои отрезки протыкают треугольники other.
    private IEnumerable<(Vec3, Vec3)> Pierce(Proximity other) => Segments.Distinct().SelectMany(s => other.Triangles.Select(t =>
    {
        Vec3 n = (t.B - t.A).Cross(t.C - t.A);
        double d0 = (s.A - t.A).Dot(n), d1 = (s.B - t.A).Dot(n);
        Vec3 x = s.A + (s.B - s.A) * (d0 / (d0 - d1));
        return d0 * d1 > 0 || d0 == d1 || !Inside(x, t, n) ? ((Vec3, Vec3)?)null : (x, x);
    })).OfType<(Vec3, Vec3)>();

    private static bool Inside(Vec3 q, Triangle t, Vec3 n) =>
        (t.B - t.A).Cross(q - t.A).Dot(n) >= 0 && (t.C - t.B).Cross(q - t.B).Dot(n) >= 0 && (t.A - t.C).Cross(q - t.C).Dot(n) >= 0;

    private static Vec3 OnSegment(Vec3 p, Vec3 a, Vec3 b)
    {
        Vec3 e = b - a;
        return e.Dot(e) == 0 ? a : a + e * Math.Clamp((p - a).Dot(e) / e.Dot(e), 0, 1);
    }

    private static (Vec3, Vec3) SegmentSegment(Vec3 p1, Vec3 q1, Vec3 p2, Vec3 q2)
    {
        Vec3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
        double a = d1.Dot(d1), e = d2.Dot(d2), f = d2.Dot(r), c = d1.Dot(r), b = d1.Dot(d2), den = a * e - b * b;
        if (a == 0 || e == 0) return a == 0 ? (p1, OnSegment(p1, p2, q2)) : (OnSegment(p2, p1, q1), p2);
        double s = den > 1e-12 * a * e ? Math.Clamp((b * f - c * e) / den, 0, 1) : 0, t = (b * s + f) / e;
        if (t < 0) (t, s) = (0, Math.Clamp(-c / a, 0, 1));
        else if (t > 1) (t, s) = (1, Math.Clamp((b - c) / a, 0, 1));
        return (p1 + d1 * s, p2 + d2 * t);
    }
}
