// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — интегралы плоской области.
namespace Kompas.StandIn;

/// <summary>Интегралы области на плоскости от начала: площадь, ∫x, ∫y, ∫x², ∫y², ∫xy (со знаком обхода).</summary>
public readonly record struct Moments(double Area, double X, double Y, double Xx, double Yy, double Xy)
{
    public static Moments operator +(Moments a, Moments b) =>
        new(a.Area + b.Area, a.X + b.X, a.Y + b.Y, a.Xx + b.Xx, a.Yy + b.Yy, a.Xy + b.Xy);

    public static Moments operator *(Moments a, double k) => new(a.Area * k, a.X * k, a.Y * k, a.Xx * k, a.Yy * k, a.Xy * k);

    /// <summary>Треугольник (начало, p, q) — вклад отрезка p→q в контурный интеграл Грина.</summary>
    public static Moments Fan(Vec3 p, Vec3 q)
    {
        double a = (p.X * q.Y - p.Y * q.X) / 2;
        return new(a, a * (p.X + q.X) / 3, a * (p.Y + q.Y) / 3, a * (p.X * p.X + p.X * q.X + q.X * q.X) / 6,
            a * (p.Y * p.Y + p.Y * q.Y + q.Y * q.Y) / 6, a * (2 * p.X * p.Y + p.X * q.Y + q.X * p.Y + 2 * q.X * q.Y) / 12);
    }

    /// <summary>Сектор круга с центром c от угла t0 на угол sweep (рад, со знаком).</summary>
    public static Moments Sector(Vec3 c, double r, double t0, double sweep)
    {
        double t1 = t0 + sweep, r3 = r * r * r / 3, r4 = r * r * r * r / 4, s2 = (Math.Sin(2 * t1) - Math.Sin(2 * t0)) / 4;
        double a = r * r * sweep / 2, u = r3 * (Math.Sin(t1) - Math.Sin(t0)), v = r3 * (Math.Cos(t0) - Math.Cos(t1));
        double uv = r4 * (Math.Pow(Math.Sin(t1), 2) - Math.Pow(Math.Sin(t0), 2)) / 2;
        return new(a, u + c.X * a, v + c.Y * a, r4 * (sweep / 2 + s2) + 2 * c.X * u + c.X * c.X * a,
            r4 * (sweep / 2 - s2) + 2 * c.Y * v + c.Y * c.Y * a, uv + c.X * v + c.Y * u + c.X * c.Y * a);
    }

    /// <summary>Центр тяжести области.</summary>
    public Vec3 Centre => new(X / Area, Y / Area, 0);

    /// <summary>Центральные моменты: около оси X (∫y²), около оси Y (∫x²) и центробежный.</summary>
    public (double AboutX, double AboutY, double Product) Central =>
        (Yy - Y * Y / Area, Xx - X * X / Area, Xy - X * Y / Area);
}
