// Stand-in КОМПАС (не КОМПАС): масса и цвет детали для KompasAPI7.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Model3D
{
    /// <summary>Цвет детали 0xRRGGBB (у тел без своего — он же) и прозрачность 0…1.</summary>
    public int Color { get; set; } = 0xA8B4C0;

    public double Transparency { get; set; }

    public IColorParam7 ColorParam => new ColorParam(Color, Transparency);

    /// <summary>Какое-то выражение сейчас даёт не то значение, по которому строили (пересчёт не прошёл).</summary>
    public bool NeedRebuild => Variables.Concat(Features.SelectMany(f => f.Parameters)).Any(v =>
    {
        try
        {
            return Math.Abs(Evaluate(v.Expression) - v.Value) > 1e-9;
        }
        catch (FormatException)
        {
            return true;
        }
    });

    /// <summary>Суммы по телам; масса — по плотности детали (г/см³ → г на мм³ / 1000).</summary>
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
