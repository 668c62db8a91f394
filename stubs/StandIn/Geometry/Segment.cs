// Stand-in КОМПАС: геометрия — отрезок A→B или дуга вокруг Centre на Sweep (рад, + против часовой) в XY.
namespace Kompas.StandIn;

public sealed record Segment(Vec3 A, Vec3 B, Vec3 Centre = default, double Sweep = 0)
{
    public const double Step = Math.PI / 36;
    public bool IsArc => Sweep != 0;
    public double Radius => (A - Centre).Length();
    public double Start => Math.Atan2(A.Y - Centre.Y, A.X - Centre.X);
    public double Length => IsArc ? Radius * Math.Abs(Sweep) : (B - A).Length();

    public static Segment Line(double x1, double y1, double x2, double y2) => new(new(x1, y1, 0), new(x2, y2, 0));

    public static Segment Arc(double cx, double cy, double r, double start, double sweep)
    {
        Vec3 c = new(cx, cy, 0);
        return new(c + Polar(r, start), c + Polar(r, start + sweep), c, sweep);
    }

    public static Segment Circle(double cx, double cy, double r) => Arc(cx, cy, r, 0, 2 * Math.PI);

    public Segment Reverse() => IsArc ? new(B, A, Centre, -Sweep) : new(B, A);

    public Vec3 At(double s) => IsArc ? Centre + Polar(Radius, Start + Sweep * s) : A + (B - A) * s;

    public Vec3 Tangent(double s) => IsArc ? Polar(Math.Sign(Sweep), Start + Sweep * s + Math.PI / 2) : (B - A).Unit();

    public IEnumerable<Vec3> Points()
    {
        int n = IsArc ? Math.Max(2, (int)Math.Ceiling(Math.Abs(Sweep) / Step - 1e-9)) : 1;
        return Enumerable.Range(0, n).Select(i => At((double)i / n));
    }

    public Moments Fan() => Nodes().Aggregate(default(Moments), (m, n) =>
        m + new Moments(1, 2 * n.P.X / 3, 2 * n.P.Y / 3, n.P.X * n.P.X / 2, n.P.Y * n.P.Y / 2, n.P.X * n.P.Y / 2) * ((n.P.X * n.D.Y - n.P.Y * n.D.X) / 2));

    public (double L, double X, double Y, double Xy, double Yy) Integrals() => Nodes().Aggregate((Length, 0.0, 0.0, 0.0, 0.0), (a, n) =>
        n.D.Length() is var w ? (a.Item1, a.Item2 + n.P.X * w, a.Item3 + n.P.Y * w, a.Item4 + n.P.X * n.P.Y * w, a.Item5 + n.P.Y * n.P.Y * w) : a);

    private IEnumerable<(Vec3 P, Vec3 D)> Nodes()
    {
        int n = IsArc ? 72 : 1;
        return Enumerable.Range(0, 2 * n).Select(i => (i / 2 + 0.5 + (i % 2 - 0.5) / Math.Sqrt(3)) / n).Select(s => (At(s), Tangent(s) * (Length / (2 * n))));
    }

    private static Vec3 Polar(double r, double t) => new(r * Math.Cos(t), r * Math.Sin(t), 0);
}
