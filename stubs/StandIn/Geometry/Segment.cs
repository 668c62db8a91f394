// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — элемент контура.
namespace Kompas.StandIn;

/// <summary>Отрезок A→B или дуга с центром <see cref="Centre"/> на угол <see cref="Sweep"/> (рад, + против часовой) в плоскости XY; Z не используется.</summary>
public sealed record Segment(Vec3 A, Vec3 B, Vec3 Centre = default, double Sweep = 0)
{
    /// <summary>Шаг разбиения дуг на отрезки, рад.</summary>
    public const double Step = Math.PI / 36;

    public static Segment Line(double x1, double y1, double x2, double y2) => new(new(x1, y1, 0), new(x2, y2, 0));

    /// <summary>Дуга: центр, радиус, начальный угол и угол раствора со знаком, рад.</summary>
    public static Segment Arc(double cx, double cy, double r, double start, double sweep)
    {
        Vec3 c = new(cx, cy, 0);
        return new(c + Polar(r, start), c + Polar(r, start + sweep), c, sweep);
    }

    public static Segment Circle(double cx, double cy, double r) => Arc(cx, cy, r, 0, 2 * Math.PI);

    public bool IsArc => Sweep != 0;
    public double Radius => (A - Centre).Length();
    public double Start => Math.Atan2(A.Y - Centre.Y, A.X - Centre.X);
    public double Length => IsArc ? Radius * Math.Abs(Sweep) : (B - A).Length();
    public Segment Reverse() => IsArc ? new(B, A, Centre, -Sweep) : new(B, A);

    /// <summary>Точка при параметре 0…1.</summary>
    public Vec3 At(double s) => IsArc ? Centre + Polar(Radius, Start + Sweep * s) : A + (B - A) * s;

    /// <summary>Единичная касательная по ходу при параметре 0…1.</summary>
    public Vec3 Tangent(double s)
    {
        if (!IsArc) return (B - A).Unit();
        Vec3 r = (At(s) - Centre).Unit();
        return new Vec3(-r.Y, r.X, 0) * Math.Sign(Sweep);
    }

    /// <summary>Точки разбиения от A включительно до B исключительно.</summary>
    public IEnumerable<Vec3> Points()
    {
        int n = IsArc ? Math.Max(2, (int)Math.Ceiling(Math.Abs(Sweep) / Step - 1e-9)) : 1;
        return Enumerable.Range(0, n).Select(i => At((double)i / n));
    }

    /// <summary>Вклад в интегралы области по формуле Грина.</summary>
    public Moments Fan() => IsArc
        ? Moments.Fan(A, Centre) + Moments.Sector(Centre, Radius, Start, Sweep) + Moments.Fan(Centre, B)
        : Moments.Fan(A, B);

    /// <summary>Наибольшее a·x + b·y на элементе.</summary>
    public double Max(double a, double b)
    {
        double m = Math.Max(a * A.X + b * A.Y, a * B.X + b * B.Y);
        if (!IsArc || (a == 0 && b == 0)) return m;
        double t = (Math.Atan2(b, a) - Start) / Sweep;
        // the extreme direction may lie inside the arc at some whole turn
        for (int k = -2; k <= 2; k++)
        {
            double s = t + k * 2 * Math.PI / Sweep;
            if (s is > 0 and < 1) m = Math.Max(m, a * Centre.X + b * Centre.Y + Radius * Math.Sqrt(a * a + b * b));
        }
        return m;
    }

    /// <summary>Интегралы по длине: длина, ∫x, ∫y, ∫xy, ∫y² ds.</summary>
    public (double L, double X, double Y, double Xy, double Yy) Integrals()
    {
        if (Sweep < 0) return Reverse().Integrals();
        double l = Length;
        if (!IsArc)
        {
            return (l, l * (A.X + B.X) / 2, l * (A.Y + B.Y) / 2, l * (2 * A.X * A.Y + A.X * B.Y + B.X * A.Y + 2 * B.X * B.Y) / 6,
                l * (A.Y * A.Y + A.Y * B.Y + B.Y * B.Y) / 3);
        }
        double r = Radius, t0 = Start, t1 = t0 + Sweep, c = Math.Cos(t0) - Math.Cos(t1), s = Math.Sin(t1) - Math.Sin(t0);
        double cx = Centre.X, cy = Centre.Y;
        return (l, r * (cx * Sweep + r * s), r * (cy * Sweep + r * c),
            r * (cx * cy * Sweep + cx * r * c + cy * r * s + r * r * (Math.Pow(Math.Sin(t1), 2) - Math.Pow(Math.Sin(t0), 2)) / 2),
            r * (cy * cy * Sweep + 2 * cy * r * c + r * r * (Sweep / 2 - (Math.Sin(2 * t1) - Math.Sin(2 * t0)) / 4)));
    }

    /// <summary>Значения y, где элемент пересекает прямую x = const (без концов).</summary>
    public IEnumerable<double> CrossingsAt(double x)
    {
        if (!IsArc)
        {
            if ((A.X - x) * (B.X - x) < 0) yield return A.Y + (B.Y - A.Y) * (x - A.X) / (B.X - A.X);
            yield break;
        }
        double r = Radius, d = r * r - (x - Centre.X) * (x - Centre.X);
        if (d <= 0) yield break;
        foreach (double y in new[] { Centre.Y - Math.Sqrt(d), Centre.Y + Math.Sqrt(d) })
        {
            double t = Math.Atan2(y - Centre.Y, x - Centre.X) - Start;
            t -= Math.Floor(t / (2 * Math.PI)) * 2 * Math.PI;
            if (Sweep > 0 ? t < Sweep : t > 0 && t - 2 * Math.PI > Sweep) yield return y;
        }
    }

    private static Vec3 Polar(double r, double t) => new(r * Math.Cos(t), r * Math.Sin(t), 0);
}
