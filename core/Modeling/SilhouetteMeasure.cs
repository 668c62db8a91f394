namespace Kompas.Mcp.Core.Modeling;

/// <summary>Замер толщины плоского силуэта по растру, без КОМПАС.</summary>
public static class SilhouetteMeasure
{
    // Предел растра: память под пиксели.
    private const double MaxPixels = 2e6;

    /// <param name="resolution">Шаг растра, мм/пиксель; 0 — по габариту.</param>
    /// <param name="offsets">Офсеты таблицы; <c>null</c> — сетка вокруг узкого места.</param>
    public static SilhouetteMeasurement Measure(IReadOnlyList<SketchEntity> entities, double resolution, double[]? offsets)
    {
        if (entities.FirstOrDefault(e => e.Type is not ("line" or "polyline" or "rectangle" or "circle" or "arc")) is { } odd)
            throw new ArgumentException($"{odd.Type} в силуэте не замеряется: контур — из line, polyline, rectangle, circle, arc.");
        if (resolution != 0 && !(resolution is >= 0.002 and <= 1.0))
            throw new ArgumentException($"resolution={resolution}: шаг растра 0.002…1.0 мм/пиксель, 0 — по габариту.", nameof(resolution));
        if (offsets?.FirstOrDefault(o => !(o >= 0 && double.IsFinite(o)), 0) is not (0 or null) and var bad)
            throw new ArgumentException($"offsets: офсет {bad} — ожидается неотрицательное число, мм.", nameof(offsets));
        var edges = entities.SelectMany(e => e.Edges()).ToList();
        RequireClosed(edges);
        var all = edges.SelectMany(e => e.Polyline(1e9)).ToList();
        double x0 = all.Min(p => p.X), y0 = all.Min(p => p.Y), x1 = all.Max(p => p.X), y1 = all.Max(p => p.Y);
        double res = resolution > 0 ? resolution : Math.Clamp(Math.Max(x1 - x0, y1 - y0) / 400, 0.002, 1.0);
        var seg = edges.SelectMany(e => e.Polyline(res).Zip(e.Polyline(res).Skip(1))).Where(s => s.First != s.Second).ToArray();
        int nx = (int)Math.Ceiling((x1 - x0) / res) + 2, ny = (int)Math.Ceiling((y1 - y0) / res) + 2;
        if ((double)nx * ny > MaxPixels)
            throw new ArgumentException($"resolution={res}: растр слишком мелкий для габарита {x1 - x0:0.###}×{y1 - y0:0.###} мм — возьмите шаг крупнее.", nameof(resolution));
        double ox = x0 - res, oy = y0 - res;

        // Ближайший отрезок границы: затравка — пиксели, через которые он идёт, затем два прохода растра,
        // где пиксель пробует ближайшие отрезки соседей (расстояния точные, до самих отрезков).
        var owner = new int[nx * ny];
        var near = new (double X, double Y)[nx * ny];
        var depth = new double[nx * ny];
        Array.Fill(owner, -1);
        Array.Fill(depth, double.MaxValue);
        void Try(int i, int j, int s)
        {
            var (a, b) = seg[s];
            double x = ox + (i + 0.5) * res, y = oy + (j + 0.5) * res, ex = b.X - a.X, ey = b.Y - a.Y;
            double t = Math.Clamp(((x - a.X) * ex + (y - a.Y) * ey) / (ex * ex + ey * ey), 0, 1);
            double px = a.X + ex * t, py = a.Y + ey * t, d = (px - x) * (px - x) + (py - y) * (py - y);
            if (d < depth[i + j * nx]) (depth[i + j * nx], owner[i + j * nx], near[i + j * nx]) = (d, s, (px, py));
        }
        for (int s = 0; s < seg.Length; s++)
        {
            var (a, b) = seg[s];
            int n = (int)Math.Ceiling(Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y)) / res * 2) + 1;
            for (int k = 0; k <= n; k++)
                Try((int)((a.X + (b.X - a.X) * k / n - ox) / res), (int)((a.Y + (b.Y - a.Y) * k / n - oy) / res), s);
        }
        for (int pass = 0; pass < 2; pass++)
        {
            bool back = pass % 2 == 1;
            for (int jj = 0; jj < ny; jj++)
                for (int ii = 0; ii < nx; ii++)
                {
                    int i = back ? nx - 1 - ii : ii, j = back ? ny - 1 - jj : jj, d = back ? 1 : -1;
                    foreach (var (k, l) in new[] { (i + d, j), (i + d, j + d), (i, j + d), (i - d, j + d) })
                        if (k >= 0 && l >= 0 && k < nx && l < ny && owner[k + l * nx] >= 0) Try(i, j, owner[k + l * nx]);
                }
        }

        // Заливка чёт-нечёт по строкам; снаружи глубина 0.
        for (int j = 0; j < ny; j++)
        {
            double y = oy + (j + 0.5) * res;
            var cross = seg.Where(s => (s.First.Y > y) != (s.Second.Y > y))
                .Select(s => s.First.X + (y - s.First.Y) * (s.Second.X - s.First.X) / (s.Second.Y - s.First.Y)).Order().ToArray();
            for (int i = 0; i < nx; i++)
                depth[i + j * nx] = cross.Count(c => c < ox + (i + 0.5) * res) % 2 == 1 ? Math.Sqrt(depth[i + j * nx]) : 0;
        }

        // Хребет: соседи по разные стороны оси штриха — направления к ближайшим точкам границы почти встречные
        // (больше 120°); у биссектрисы угла контура они под углом угла и в хребет не идут.
        List<(double Width, double X, double Y)> ridge = [];
        for (int i = 0; i < nx; i++)
            for (int j = 0; j < ny; j++)
                foreach (var (k, l) in new[] { (i + 1, j), (i, j + 1) })
                {
                    if (k >= nx || l >= ny || depth[i + j * nx] == 0 || depth[k + l * nx] == 0) continue;
                    var (p, q) = (near[i + j * nx], near[k + l * nx]);
                    double ux = p.X - (ox + (i + 0.5) * res), uy = p.Y - (oy + (j + 0.5) * res);
                    double vx = q.X - (ox + (k + 0.5) * res), vy = q.Y - (oy + (l + 0.5) * res);
                    if (ux * vx + uy * vy < -0.5 * depth[i + j * nx] * depth[k + l * nx])
                        ridge.Add((Math.Sqrt((p.X - q.X) * (p.X - q.X) + (p.Y - q.Y) * (p.Y - q.Y)), (p.X + q.X) / 2, (p.Y + q.Y) / 2));
                }
        if (ridge.Count == 0)
            throw new ArgumentException($"Силуэт тоньше шага растра {res} мм: задайте resolution мельче.", nameof(resolution));
        var narrowest = ridge.MinBy(r => r.Width);
        double half = narrowest.Width / 2;
        double[] table = offsets is { Length: > 0 } ? offsets
            : [.. new[] { 0.25, 0.5, 0.75, 0.9, 1.1, 1.25, 1.5 }.Select(k => Math.Round(k * half, 3)).Where(c => c > 0).Distinct()];
        return new SilhouetteMeasurement(res, ridge.Select(r => r.Width).Order().ElementAt(ridge.Count / 2),
            narrowest.Width, narrowest.X, narrowest.Y, Pieces(depth, nx, 0), [.. table.Select(c => (c, Pieces(depth, nx, c)))]);
    }

    /// <summary>Концы отрезков и дуг сходятся попарно; свободный конец — контур открыт.</summary>
    private static void RequireClosed(List<SketchEdge> edges)
    {
        var ends = edges.Where(e => e.Sweep < 360).SelectMany(e => new[] { e.A, e.B })
            .GroupBy(p => (Math.Round(p.X, 4), Math.Round(p.Y, 4))).FirstOrDefault(g => g.Count() % 2 == 1);
        if (ends is not null)
            throw new ArgumentException(FormattableString.Invariant(
                $"Контур не замкнут: свободный конец в ({ends.Key.Item1:0.###}, {ends.Key.Item2:0.###}). Замерить можно только замкнутый силуэт."));
    }

    /// <summary>Число связных (по сторонам) кусков области глубже <paramref name="offset"/>.</summary>
    private static int Pieces(double[] depth, int nx, double offset)
    {
        int ny = depth.Length / nx, count = 0;
        var seen = new bool[nx * ny];
        var stack = new Stack<(int, int)>();
        for (int i = 0; i < nx; i++)
            for (int j = 0; j < ny; j++)
            {
                if (seen[i + j * nx] || !(depth[i + j * nx] > offset)) continue;
                count++;
                stack.Push((i, j));
                seen[i + j * nx] = true;
                while (stack.TryPop(out var c))
                    foreach (var (k, l) in new[] { (c.Item1 + 1, c.Item2), (c.Item1 - 1, c.Item2), (c.Item1, c.Item2 + 1), (c.Item1, c.Item2 - 1) })
                        if (k >= 0 && l >= 0 && k < nx && l < ny && !seen[k + l * nx] && depth[k + l * nx] > offset)
                        {
                            seen[k + l * nx] = true;
                            stack.Push((k, l));
                        }
            }
        return count;
    }
}
