// Stand-in КОМПАС: вращение.
namespace Kompas.StandIn;

public sealed partial class FeatureRotation : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        Sketch sketch = SketchAt(0);
        if (sketch.AxisLine() is not { } axis) throw Fail($"В эскизе нет осевой линии (type=axis): вращать не вокруг чего.");
        double angle = Positive("Угол 1");
        if (angle > 360 + Tol) throw Fail($"Угол вращения больше 360°: {angle}.");
        Frame f = sketch.Frame;
        Vec3 a = axis.A, u = (axis.B - axis.A).Unit(), v = new(-u.Y, u.X, 0);
        IReadOnlyList<Contour> loops = Loops(sketch);
        foreach (Contour c in loops)
        {
            double[] r = [.. c.Polygon.Select(p => (p - a).Dot(v))];
            if (r.Min() < -Tol && r.Max() > Tol) throw Fail($"Контур пересекает ось вращения.");
            int side = r.Max() > Tol ? 1 : -1;
            Contour local = c.Mapped(p => new Vec3((p - a).Dot(u), (p - a).Dot(v) * side, 0), side < 0);
            Vec3 x = f.Dir(u), y = f.Dir(v * side);
            Frame turn = new(f.Point(a), x, y, x.Cross(y));
            if (!Forward) turn = turn.In(Frame.Rotation(turn.Origin, x, -angle * Math.PI / 180));
            Add(model, new Revolution(turn, local, Math.Min(angle, 360) * Math.PI / 180, Cut != Hole(loops, c)), Cut);
        }
    }
}
