// Stand-in КОМПАС: кинематическая операция, не сам КОМПАС.
namespace Kompas.StandIn;

/// <summary>
/// Профиль вдоль траектории. Ближайший простой кусок — призма профиля по его нормали на длину траектории
/// (точна для прямой траектории, по объёму — и для плавной).
/// </summary>
public sealed partial class FeatureSweep : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        Sketch profile = SketchAt(0), path = SketchAt(1);
        Contour c = profile.Contours().FirstOrDefault()
            ?? throw new InvalidOperationException("В эскизе профиля нет замкнутого контура.");
        List<Segment> curves = Curves(path);
        if (curves.Count == 0)
            throw new InvalidOperationException("В эскизе траектории нет отрезков и дуг.");
        Frame f = profile.Frame;
        // Начало траектории — её конец, ближайший к плоскости профиля; направление — касательная там.
        (Vec3 Dir, double Off) start = curves
            .SelectMany(s => new[] { (s.Tangent(0), s.A), (-s.Tangent(1), s.B) })
            .Select(e => (path.Frame.Dir(e.Item1), Math.Abs(f.Local(path.Frame.Point(e.Item2)).Z)))
            .MinBy(e => e.Item2);
        if (start.Off > 1e-3)
            throw new InvalidOperationException("Траектория не начинается на плоскости профиля.");
        Add(model, Extruded(f, c, start.Dir.Dot(f.Z) >= 0 ? 1 : -1, 0, curves.Sum(s => s.Length), Cut), Cut);
    }
}
