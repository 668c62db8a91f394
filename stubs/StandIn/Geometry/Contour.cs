// Stand-in КОМПАС: геометрия — один замкнутый контур в XY, обход приводится к обходу против часовой.
namespace Kompas.StandIn;

public sealed class Contour
{
    public Contour(IReadOnlyList<Segment> segments)
    {
        if (segments.Count == 0) throw new ArgumentException("Контур пуст.");
        Moments m = segments.Aggregate(default(Moments), (sum, s) => sum + s.Fan());
        Segments = m.Area >= 0 ? segments : [.. segments.Reverse().Select(s => s.Reverse())];
        Moments = m.Area >= 0 ? m : m * -1;
        Polygon = [.. Segments.SelectMany(s => s.Points())];
    }

    public IReadOnlyList<Segment> Segments { get; }
    internal Moments Moments { get; }
    internal IReadOnlyList<Vec3> Polygon { get; }

    internal double Depth(double x, double y)
    {
        bool inside = false;
        double d = double.MaxValue;
        for (int i = 0, n = Polygon.Count; i < n; i++)
        {
            Vec3 p = Polygon[i], q = Polygon[(i + 1) % n], e = q - p, w = new(x - p.X, y - p.Y, 0);
            if ((p.Y > y) != (q.Y > y) && x < p.X + e.X * (y - p.Y) / e.Y) inside = !inside;
            d = Math.Min(d, (w - e * Math.Clamp(w.Dot(e) / e.Dot(e), 0, 1)).Length());
        }
        return inside ? d : -d;
    }

    internal Vec3 Inner()
    {
        Vec3 c = Moments.Centre, t = Segments[0].Tangent(0.5);
        return Depth(c.X, c.Y) > 0 ? c : Segments[0].At(0.5) + new Vec3(-t.Y, t.X, 0) * (1e-3 * Math.Sqrt(Moments.Area));
    }

    internal IEnumerable<(int, int, int)> Triangulate()
    {
        List<int> idx = [.. Enumerable.Range(0, Polygon.Count)];
        var p = Polygon;
        for (int n; (n = idx.Count) > 3;)
        {
            int k = Enumerable.Range(0, n).FirstOrDefault(i => idx[(i + n - 1) % n] is var a && idx[i] is var b && idx[(i + 1) % n] is var c
                && Turn(p[a], p[b], p[c]) > 1e-12 && !idx.Any(j => j != a && j != b && j != c && Inside(p[j], p[a], p[b], p[c])));
            yield return (idx[(k + n - 1) % n], idx[k], idx[(k + 1) % n]);
            idx.RemoveAt(k);
        }
        yield return (idx[0], idx[1], idx[2]);
    }

    internal Contour Mapped(Func<Vec3, Vec3> map, bool mirror) =>
        new([.. Segments.Select(s => new Segment(map(s.A), map(s.B), s.IsArc ? map(s.Centre) : default, mirror ? -s.Sweep : s.Sweep))]);

    private static double Turn(Vec3 a, Vec3 b, Vec3 c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

    private static bool Inside(Vec3 p, Vec3 a, Vec3 b, Vec3 c) => Turn(a, b, p) >= 0 && Turn(b, c, p) >= 0 && Turn(c, a, p) >= 0;
}
