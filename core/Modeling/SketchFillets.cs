namespace Kompas.Mcp.Core.Modeling;

/// <summary>Скругления fillet: их радиус становится размером дуги, которую строит решатель КОМПАС.</summary>
public static class SketchFillets
{
    public static bool Any(IReadOnlyList<SketchEntity> entities) => entities.Any(e => e.Type == "fillet");

    /// <summary>Размеры вызова вместе с радиусами скруглений.</summary>
    public static IReadOnlyList<SketchDimensionInput>? WithDimensions(
        IReadOnlyList<SketchEntity> entities, IReadOnlyList<SketchDimensionInput>? dimensions) =>
        Any(entities)
            ? [.. dimensions ?? [], .. entities.Select((e, i) => (e, i))
                .Where(f => f.e.Type == "fillet" && dimensions?.Any(d => d.Entity == f.i) != true)
                .Select(f => new SketchDimensionInput { Kind = "radius", Entity = f.i, Value = f.e.Radius })]
            : dimensions;

    /// <summary>
    /// Рёбра каждого примитива для построения; fillet становится дугой на своём месте (номера не сдвигаются),
    /// а два отрезка, сходящихся в его углу, укорачиваются до точек касания.
    /// </summary>
    internal static List<SketchEdge>[] Resolve(IReadOnlyList<SketchEntity> entities)
    {
        var parts = entities.Select(e => e.Edges().ToList()).ToArray();
        for (int f = 0; f < parts.Length; f++)
        {
            if (entities[f].Type != "fillet") continue;
            var (c, r) = (entities[f].Points[0], entities[f].Radius);
            // Отрезки с концом в углу: (примитив, ребро, конец A ли это).
            var legs = parts.SelectMany((edges, i) => edges.Select((e, k) => (i, k, e))
                .Where(l => l.e.Arc is null && (Near(l.e.A, c) || Near(l.e.B, c)))).Take(3).ToList();
            if (legs.Count != 2)
                throw new ArgumentException(
                    $"fillet [{f}]: в точке ({Fmt(c.X)}, {Fmt(c.Y)}) должны сходиться ровно два отрезка этого вызова, найдено {legs.Count}.");
            var far = legs.Select(l => Near(l.e.A, c) ? l.e.B : l.e.A).ToArray();
            var u = far.Select(p => Unit((p.X - c.X, p.Y - c.Y))).ToArray();
            double half = Math.Acos(Math.Clamp(u[0].X * u[1].X + u[0].Y * u[1].Y, -1, 1)) / 2;
            double t = r / Math.Tan(half);
            if (half < 1e-6 || Math.PI / 2 - half < 1e-6 || far.Any(p => Dist(p, c) < t - 1e-9))
                throw new ArgumentException($"fillet [{f}]: радиус {Fmt(r)} не помещается в угол ({Fmt(c.X)}, {Fmt(c.Y)}).");
            var tangent = u.Select(v => (X: c.X + v.X * t, Y: c.Y + v.Y * t)).ToArray();
            for (int k = 0; k < 2; k++)
                parts[legs[k].i][legs[k].k] = Near(legs[k].e.A, c) ? legs[k].e with { A = tangent[k] } : legs[k].e with { B = tangent[k] };
            var bis = Unit((u[0].X + u[1].X, u[0].Y + u[1].Y));
            (double X, double Y) o = (c.X + bis.X * r / Math.Sin(half), c.Y + bis.Y * r / Math.Sin(half));
            double[] deg = [.. tangent.Select(p => Math.Atan2(p.Y - o.Y, p.X - o.X) * 180 / Math.PI)];
            // Дуга скругления — меньшая из двух: против часовой от той точки касания, откуда до другой меньше 180°.
            int s = ((deg[1] - deg[0]) % 360 + 360) % 360 < 180 ? 0 : 1;
            parts[f] = [new(tangent[s], tangent[1 - s], (o, r, deg[s], deg[1 - s]))];
        }
        return parts;
    }

    private static bool Near((double X, double Y) a, (double X, double Y) b) => Dist(a, b) < 1e-6;

    private static double Dist((double X, double Y) a, (double X, double Y) b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    private static (double X, double Y) Unit((double X, double Y) v) => (v.X / Math.Sqrt(v.X * v.X + v.Y * v.Y), v.Y / Math.Sqrt(v.X * v.X + v.Y * v.Y));

    private static string Fmt(double v) => v.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
}
