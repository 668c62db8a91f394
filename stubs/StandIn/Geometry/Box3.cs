// Stand-in КОМПАС: геометрия — габарит.
namespace Kompas.StandIn;

public readonly record struct Box3(Vec3 Min, Vec3 Max)
{
    public static Box3 Empty { get; } = new(new(double.MaxValue, double.MaxValue, double.MaxValue), new(double.MinValue, double.MinValue, double.MinValue));
    public bool IsEmpty => Min.X > Max.X;
    public Vec3 Size => Max - Min;
    public Vec3 Centre => (Min + Max) / 2;
    public Box3 Add(Vec3 p) => new(new(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z)), new(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z)));
    public Box3 Union(Box3 b) => b.IsEmpty ? this : Add(b.Min).Add(b.Max);
}
