// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — замкнутый контур.
namespace Kompas.StandIn;

/// <summary>Замкнутый контур из отрезков и дуг в плоскости XY; обход приводится к обходу против часовой.</summary>
public sealed class Contour
{
    public Contour(IReadOnlyList<Segment> segments)
    {
        if (segments.Count == 0) throw new ArgumentException("Контур пуст.");
        Moments m = segments.Aggregate(default(Moments), (sum, s) => sum + s.Fan());
        Segments = m.Area >= 0 ? segments : segments.Reverse().Select(s => s.Reverse()).ToArray();
        Moments = m.Area >= 0 ? m : m * -1;
        Polygon = Segments.SelectMany(s => s.Points()).ToArray();
    }

    public IReadOnlyList<Segment> Segments { get; }

    /// <summary>Интегралы области контура (площадь положительна).</summary>
    internal Moments Moments { get; }

    /// <summary>Ломаная разбиения против часовой.</summary>
    internal IReadOnlyList<Vec3> Polygon { get; }

    /// <summary>Прямоугольник по двум углам.</summary>
    public static Contour Rectangle(double x1, double y1, double x2, double y2) => new([Segment.Line(x1, y1, x2, y1),
        Segment.Line(x2, y1, x2, y2), Segment.Line(x2, y2, x1, y2), Segment.Line(x1, y2, x1, y1)]);

    /// <summary>Наибольшее a·x + b·y на контуре.</summary>
    internal double Max(double a, double b) => Segments.Max(s => s.Max(a, b));

    /// <summary>Расстояние от точки до контура: внутри +, снаружи −.</summary>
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

    /// <summary>Точка внутри контура: центр тяжести или точка у середины первого элемента.</summary>
    internal Vec3 Inner()
    {
        Vec3 c = Moments.Centre;
        if (Depth(c.X, c.Y) > 0) return c;
        Segment s = Segments[0];
        Vec3 t = s.Tangent(0.5);
        return s.At(0.5) + new Vec3(-t.Y, t.X, 0) * (1e-3 * Math.Sqrt(Moments.Area));
    }

    /// <summary>Треугольники ломаной (отсечение ушей), индексы вершин против часовой.</summary>
    internal IEnumerable<(int, int, int)> Triangulate()
    {
        List<int> idx = [.. Enumerable.Range(0, Polygon.Count)];
        var p = Polygon;
        while (idx.Count > 3)
        {
            int n = idx.Count, k = 0;
            for (; k < n; k++)
            {
                int a = idx[(k + n - 1) % n], b = idx[k], c = idx[(k + 1) % n];
                if (Turn(p[a], p[b], p[c]) > 1e-12 && !idx.Any(j => j != a && j != b && j != c && Inside(p[j], p[a], p[b], p[c]))) break;
            }
            k %= n;
            yield return (idx[(k + n - 1) % n], idx[k], idx[(k + 1) % n]);
            idx.RemoveAt(k);
        }
        yield return (idx[0], idx[1], idx[2]);
    }

    /// <summary>Контур в других координатах плоскости: map переводит точки, mirror — меняет ли он обход.</summary>
    internal Contour Mapped(Func<Vec3, Vec3> map, bool mirror) =>
        new(Segments.Select(s => new Segment(map(s.A), map(s.B), s.IsArc ? map(s.Centre) : default, mirror ? -s.Sweep : s.Sweep)).ToArray());

    private static double Turn(Vec3 a, Vec3 b, Vec3 c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

    private static bool Inside(Vec3 p, Vec3 a, Vec3 b, Vec3 c) => Turn(a, b, p) >= 0 && Turn(b, c, p) >= 0 && Turn(c, a, p) >= 0;
}
