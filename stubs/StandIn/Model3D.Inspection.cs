// Stand-in КОМПАС: масса, цвет и пересборка детали.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Model3D
{
    public IColorParam7 ColorParam { get; } = new ColorParam(0xA8B4C0, 0);

    // an expression now gives another value than the one built on
    public bool NeedRebuild => Variables.Concat(Features.SelectMany(f => f.Parameters)).Any(v =>
    {
        try { return Math.Abs(Evaluate(v.Expression) - v.Value) > 1e-9; }
        catch (FormatException) { return true; }
    });

    public IMassInertiaParam7 MassInertiaParam
    {
        get
        {
            double v = Bodies.Sum(b => b.Volume());
            Vec3 c = Math.Abs(v) < 1e-9 ? default : Bodies.Aggregate(default(Vec3), (s, b) => s + b.Centroid() * b.Volume()) / v;
            return new MassProperties(v, v * Density / 1000, Bodies.Sum(b => b.Area()), c.X, c.Y, c.Z);
        }
    }
}

internal sealed record MassProperties(double Volume, double Mass, double Area, double Xc, double Yc, double Zc) : IMassInertiaParam7;
