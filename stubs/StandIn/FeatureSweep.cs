// Stand-in КОМПАС: кинематика.
namespace Kompas.StandIn;

public sealed partial class FeatureSweep : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        Sketch profile = SketchAt(0), path = SketchAt(1);
        Contour c = Loops(profile)[0];
        List<Segment> curves = Curves(path);
        if (curves.Count == 0) throw Fail($"В эскизе траектории нет отрезков и дуг.");
        Frame f = profile.Frame;
        var (dir, off) = curves.SelectMany(s => new[] { (s.Tangent(0), s.A), (-s.Tangent(1), s.B) })
            .Select(e => (path.Frame.Dir(e.Item1), Math.Abs(f.Local(path.Frame.Point(e.Item2)).Z))).MinBy(e => e.Item2);
        if (off > 1e-3) throw Fail($"Траектория не начинается на плоскости профиля.");
        // Extrudes straight by the path's length; a real sweep follows the path's curves.
        Add(model, Extruded(f, c, dir.Dot(f.Z) >= 0 ? 1 : -1, 0, curves.Sum(s => s.Length), Cut), Cut);
    }
}
