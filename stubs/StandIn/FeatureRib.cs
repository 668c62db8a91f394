// Stand-in КОМПАС: ребро жёсткости, не сам КОМПАС.
using Kompas6Constants;

namespace Kompas.StandIn;

/// <summary>
/// Ребро жёсткости: область между разомкнутым контуром эскиза и телом в сторону, заданную направлением в плоскости
/// эскиза (опора double[2]), толщиной «Толщина» по нормали — симметрично или в одну сторону. Уклон стенок не строится.
/// </summary>
public sealed partial class FeatureRib : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        Sketch sketch = SketchAt(0);
        double t = Positive("Толщина");
        double[] way = Refs.ElementAtOrDefault(1)?.Point ?? [0, 1];
        Vec3 dir = new(way[0], way[1], 0);
        List<Segment> curves = Curves(sketch);
        if (curves.Count == 0 || model.Bodies.Count == 0)
            throw new InvalidOperationException(curves.Count == 0 ? "В эскизе нет отрезков контура ребра." : "Нет тела для ребра.");
        Frame f = sketch.Frame;
        Box3 box = BoxOf(model);
        double reach = box.Size.Length(), step = reach / 400;
        List<Vec3> line = [.. curves.SelectMany(s => s.Points()), curves[^1].B], foot = [];
        foreach (Vec3 p in line)
        {
            // Идём от контура в сторону side до материала.
            double s = 0;
            while (s <= reach && !model.Bodies.Any(b => Inside(b, f.Point(p + dir * s))))
                s += step;
            if (s > reach)
                throw new InvalidOperationException("Ребро не доходит до тела в эту сторону — переберите side.");
            // Граница материала — делением шага пополам.
            for (double a = Math.Max(0, s - step), k = 0; k < 30 && s > 0; k++)
            {
                double mid = (a + s) / 2;
                if (model.Bodies.Any(b => Inside(b, f.Point(p + dir * mid)))) s = mid;
                else a = mid;
            }
            foot.Add(p + dir * s);
        }
        foot.Reverse();
        List<Vec3> ring = [];
        foreach (Vec3 p in line.Concat(foot).Where(p => ring.Count == 0 || (p - ring[^1]).Length() > Tol))
            ring.Add(p);
        List<Segment> edges = [.. ring.Select((p, i) => new Segment(p, ring[(i + 1) % ring.Count])).Where(s => s.Length > Tol)];
        Contour c = edges.Count >= 3 ? new Contour(edges) : throw new InvalidOperationException("Контур ребра уже лежит на теле.");
        if (c.Moments.Area < Tol)
            throw new InvalidOperationException("Контур ребра уже лежит на теле.");
        Add(model, new Prism(f with { Origin = f.Point(0, 0, Direction == ksDirectionTypeEnum.dtMiddlePlane ? -t / 2 : 0) }, c, t), false);
    }
}
