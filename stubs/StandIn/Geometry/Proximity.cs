// Stand-in КОМПАС: геометрия — расстояния и углы.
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
    public static Proximity Plane(Frame frame)
    {
        Vec3 a = frame.Point(-Far, -Far), b = frame.Point(Far, -Far), c = frame.Point(Far, Far), d = frame.Point(-Far, Far);
        return new Proximity { Normal = frame.Z }.Mesh([new(a, b, c), new(a, c, d)]);
    }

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
        (double D, Vec3 P, Vec3 Q) best = (double.MaxValue, default, default);
        void Try(Vec3 p, Vec3 q)
        {
            double d = (p - q).Length();
            if (d < best.D) best = (d, p, q);
        }
        foreach (Vec3 p in Points.Distinct()) other.Closest(p, q => Try(p, q));
        foreach (Vec3 q in other.Points.Distinct()) Closest(q, p => Try(p, q));
        var mine = Segments.Distinct().ToList();
        var theirs = other.Segments.Distinct().ToList();
        foreach (var s in mine)
        {
            foreach (var t in theirs)
            {
                var (p, q) = SegmentSegment(s.A, s.B, t.A, t.B);
                Try(p, q);
            }
            foreach (Triangle t in other.Triangles) if (Pierce(s.A, s.B, t) is { } x) Try(x, x);
        }
        foreach (var s in theirs) foreach (Triangle t in Triangles) if (Pierce(s.A, s.B, t) is { } x) Try(x, x);
        return best;
    }

    public double? Angle(Proximity other)
    {
        double Deg(double c) => Math.Acos(Math.Clamp(Math.Abs(c), 0, 1)) * 180 / Math.PI;
        return (Line, Normal, other.Line, other.Normal) switch
        {
            ({ } u, _, { } v, _) => Deg(u.Unit().Dot(v.Unit())),
            (_, { } n, _, { } m) => Deg(n.Unit().Dot(m.Unit())),
            ({ } u, _, _, { } m) => 90 - Deg(u.Unit().Dot(m.Unit())),
            (_, { } n, { } v, _) => 90 - Deg(n.Unit().Dot(v.Unit())),
            _ => null,
        };
    }

    private void Closest(Vec3 p, Action<Vec3> found)
    {
        foreach (Vec3 q in Points) found(q);
        foreach (var s in Segments) found(OnSegment(p, s.A, s.B));
        foreach (Triangle t in Triangles)
        {
            Vec3 n = (t.B - t.A).Cross(t.C - t.A), q = p - n * ((p - t.A).Dot(n) / n.Dot(n));
            if (Inside(q, t, n)) found(q);
        }
    }

    private static bool Inside(Vec3 q, Triangle t, Vec3 n) =>
        (t.B - t.A).Cross(q - t.A).Dot(n) >= 0 && (t.C - t.B).Cross(q - t.B).Dot(n) >= 0 && (t.A - t.C).Cross(q - t.C).Dot(n) >= 0;
    private static Vec3 OnSegment(Vec3 p, Vec3 a, Vec3 b)
    {
        Vec3 e = b - a;
        double l = e.Dot(e);
        return l == 0 ? a : a + e * Math.Clamp((p - a).Dot(e) / l, 0, 1);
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

    private static Vec3? Pierce(Vec3 p, Vec3 q, Triangle t)
    {
        Vec3 n = (t.B - t.A).Cross(t.C - t.A);
        double d0 = (p - t.A).Dot(n), d1 = (q - t.A).Dot(n);
        if (d0 * d1 > 0 || d0 == d1) return null;
        Vec3 x = p + (q - p) * (d0 / (d0 - d1));
        return Inside(x, t, n) ? x : null;
    }
}
