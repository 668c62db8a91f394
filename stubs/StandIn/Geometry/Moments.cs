// Stand-in КОМПАС: геометрия — интегралы области: площадь, ∫x, ∫y, ∫x², ∫y², ∫xy.
namespace Kompas.StandIn;

public readonly record struct Moments(double Area, double X, double Y, double Xx, double Yy, double Xy)
{
    public Vec3 Centre => new(X / Area, Y / Area, 0);

    public (double AboutX, double AboutY, double Product) Central => (Yy - Y * Y / Area, Xx - X * X / Area, Xy - X * Y / Area);

    public static Moments operator +(Moments a, Moments b) => new(a.Area + b.Area, a.X + b.X, a.Y + b.Y, a.Xx + b.Xx, a.Yy + b.Yy, a.Xy + b.Xy);

    public static Moments operator *(Moments a, double k) => new(a.Area * k, a.X * k, a.Y * k, a.Xx * k, a.Yy * k, a.Xy * k);

    public static Moments Fan(Vec3 p, Vec3 q)
    {
        double a = (p.X * q.Y - p.Y * q.X) / 2;
        return new(a, a * (p.X + q.X) / 3, a * (p.Y + q.Y) / 3, a * (p.X * p.X + p.X * q.X + q.X * q.X) / 6,
            a * (p.Y * p.Y + p.Y * q.Y + q.Y * q.Y) / 6, a * (2 * p.X * p.Y + p.X * q.Y + q.X * p.Y + 2 * q.X * q.Y) / 12);
    }
}
