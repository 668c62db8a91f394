// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — система координат куска.
namespace Kompas.StandIn;

/// <summary>Система координат: начало и орты; после зеркала — левая.</summary>
public sealed record Frame(Vec3 Origin, Vec3 X, Vec3 Y, Vec3 Z)
{
    public static Frame World { get; } = new(default, Vec3.Axis(0), Vec3.Axis(1), Vec3.Axis(2));

    /// <summary>Правая система по началу, направлению X и направлению в плоскости XY.</summary>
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
    public bool Right => X.Cross(Y).Dot(Z) > 0;

    /// <summary>Эта система, заданная в координатах <paramref name="outer"/>, — в мировых (копия, массив, компонент).</summary>
    public Frame In(Frame outer) => new(outer.Point(Origin), outer.Dir(X), outer.Dir(Y), outer.Dir(Z));

    /// <summary>Поворот вокруг оси как преобразование для <see cref="In"/>; угол в радианах.</summary>
    public static Frame Rotation(Vec3 point, Vec3 axis, double angle)
    {
        Vec3 k = axis.Unit();
        Vec3 R(Vec3 v) => v * Math.Cos(angle) + k.Cross(v) * Math.Sin(angle) + k * (k.Dot(v) * (1 - Math.Cos(angle)));
        return new(point - R(point), R(Vec3.Axis(0)), R(Vec3.Axis(1)), R(Vec3.Axis(2)));
    }

    /// <summary>Зеркало относительно плоскости как преобразование для <see cref="In"/>.</summary>
    public static Frame Mirror(Vec3 point, Vec3 normal)
    {
        Vec3 n = normal.Unit();
        Vec3 M(Vec3 v) => v - n * (2 * n.Dot(v));
        return new(n * (2 * n.Dot(point)), M(Vec3.Axis(0)), M(Vec3.Axis(1)), M(Vec3.Axis(2)));
    }
}
