// Stand-in КОМПАС: геометрия — система координат (после зеркала левая); f.In(outer) — f, заданная в координатах outer.
namespace Kompas.StandIn;

public sealed record Frame(Vec3 Origin, Vec3 X, Vec3 Y, Vec3 Z)
{
    public static Frame World { get; } = new(default, Vec3.Axis(0), Vec3.Axis(1), Vec3.Axis(2));
    public bool Right => X.Cross(Y).Dot(Z) > 0;

    public static Frame Of(Vec3 origin, Vec3 x, Vec3 y)
    {
        Vec3 u = x.Unit(), v = (y - u * y.Dot(u)).Unit();
        return new(origin, u, v, u.Cross(v));
    }

    public Vec3 Dir(Vec3 local) => X * local.X + Y * local.Y + Z * local.Z;
    public Vec3 Point(Vec3 local) => Origin + Dir(local);
    public Vec3 Point(double x, double y, double z = 0) => Point(new Vec3(x, y, z));
    public Vec3 LocalDir(Vec3 world) => new(world.Dot(X), world.Dot(Y), world.Dot(Z));
    public Vec3 Local(Vec3 world) => LocalDir(world - Origin);
    public Frame In(Frame outer) => new(outer.Point(Origin), outer.Dir(X), outer.Dir(Y), outer.Dir(Z));

    public static Frame Rotation(Vec3 point, Vec3 axis, double angle)
    {
        Vec3 k = axis.Unit();
        return Fixing(point, v => v * Math.Cos(angle) + k.Cross(v) * Math.Sin(angle) + k * (k.Dot(v) * (1 - Math.Cos(angle))));
    }

    public static Frame Mirror(Vec3 point, Vec3 normal)
    {
        Vec3 n = normal.Unit();
        return Fixing(point, v => v - n * (2 * n.Dot(v)));
    }

    private static Frame Fixing(Vec3 point, Func<Vec3, Vec3> f) => new(point - f(point), f(Vec3.Axis(0)), f(Vec3.Axis(1)), f(Vec3.Axis(2)));
}
