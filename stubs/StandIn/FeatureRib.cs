// Stand-in КОМПАС: ребро жёсткости.
using Kompas6Constants;

namespace Kompas.StandIn;

public sealed partial class FeatureRib : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        Sketch sketch = SketchAt(0);
        double t = Positive("Толщина");
        double[] way = Refs.ElementAtOrDefault(1)?.Point ?? [0, 1];
        List<Segment> curves = Curves(sketch);
        if (curves.Count == 0 || model.Bodies.Count == 0)
            throw new InvalidOperationException(curves.Count == 0 ? "В эскизе нет отрезков контура ребра." : "Нет тела для ребра.");
        Frame f = sketch.Frame;
        Vec3 dir = new(way[0], way[1], 0);
        bool Solid(Vec3 p) => model.Bodies.Any(b => Inside(b, f.Point(p)));
        double reach = model.Bodies.Aggregate(Box3.Empty, (b, x) => b.Union(x.Box())).Size.Length(), step = reach / 400;
        List<Vec3> line = [.. curves.SelectMany(s => s.Points()), curves[^1].B], foot = [], ring = [];
        foreach (Vec3 p in line)
        {
            double s = 0;
            while (s <= reach && !Solid(p + dir * s)) s += step;
            if (s > reach) throw Fail($"Ребро не доходит до тела в эту сторону — переберите side.");
            for (double a = Math.Max(0, s - step), k = 0; k < 30; k++)
                if (Solid(p + dir * ((a + s) / 2))) s = (a + s) / 2; else a = (a + s) / 2;
            foot.Add(p + dir * s);
        }
        foot.Reverse();
        foreach (Vec3 p in line.Concat(foot)) if (ring.Count == 0 || (p - ring[^1]).Length() > Tol) ring.Add(p);
        List<Segment> edges = [.. ring.Select((p, i) => new Segment(p, ring[(i + 1) % ring.Count])).Where(s => s.Length > Tol)];
        if (edges.Count < 3 || new Contour(edges) is not { Moments.Area: >= Tol } c) throw Fail($"Контур ребра уже лежит на теле.");
        Add(model, new Prism(f with { Origin = f.Point(0, 0, Direction == ksDirectionTypeEnum.dtMiddlePlane ? -t / 2 : 0) }, c, t), false);
    }
}
