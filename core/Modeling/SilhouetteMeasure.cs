/*
 * Measures a closed flat outline on a raster, without KOMPAS. After a closure check, the outline
 * is cut into short segments. Each pixel gets its nearest boundary point by seeding along segments
 * and then two raster sweeps, and an even-odd test zeroes outside pixels. Neighbour pairs facing
 * opposite boundaries give stroke widths, and flood fills count the pieces left at each inward
 * offset.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Замер толщины плоского силуэта по растру, без КОМПАС.</summary>
public static class SilhouetteMeasure
{
    public static SilhouetteMeasurement Measure(IReadOnlyList<SketchEntity> entities, double resolution, double[]? offsets)
    {
        if (entities.FirstOrDefault(e => e.Type is not ("line" or "polyline" or "rectangle" or "circle" or "arc")) is { } odd)
            throw new ArgumentException($"{odd.Type} в силуэте не замеряется: контур — из line, polyline, rectangle, circle, arc.");
        if (resolution != 0 && resolution is not (>= 0.002 and <= 1.0) || offsets?.Any(o => !(o >= 0)) == true)
            throw new ArgumentException("resolution — 0.002…1.0 мм/пиксель или 0; offsets — неотрицательные, мм.");
        // Ends are matched after rounding to 4 decimals, and full circles are skipped, so a lone
        // line (0,0)–(10,0) fails at (0,0).
        var edges = entities.SelectMany(e => e.Edges()).ToList();
        // Замкнутый контур: концы отрезков и дуг сходятся попарно.
        if (edges.Where(e => e.Sweep < 360).SelectMany(e => new[] { e.A, e.B }).GroupBy(p => (Math.Round(p.X, 4), Math.Round(p.Y, 4)))
            .FirstOrDefault(g => g.Count() % 2 == 1) is { } free)
            throw new ArgumentException(FormattableString.Invariant($"Контур не замкнут: свободный конец в ({free.Key.Item1}, {free.Key.Item2})."));
        var all = edges.SelectMany(e => e.Polyline(1e-3)).ToList();
        double x0 = all.Min(p => p.X), y0 = all.Min(p => p.Y), w = all.Max(p => p.X) - x0, h = all.Max(p => p.Y) - y0;
        // Auto step: a 100×40 mm box gives 0.25 mm, so nx = 402 and ny = 162. The origin sits one
        // pixel outside the box.
        double res = resolution > 0 ? resolution : Math.Clamp(Math.Max(w, h) / 400, 0.002, 1.0), ox = x0 - res, oy = y0 - res;
        // Кайма в пиксель: крайние пиксели снаружи, соседи не переходят через край строки.
        int nx = (int)Math.Ceiling(w / res) + 2, ny = (int)Math.Ceiling(h / res) + 2, n = nx * ny;
        if ((double)nx * ny > 2e6)
            throw new ArgumentException($"resolution={res}: растр слишком мелкий для габарита {w:0.###}×{h:0.###} мм.", nameof(resolution));
        // Zero-length pairs are dropped, so the projection in Try never divides by zero.
        var seg = edges.SelectMany(e => e.Polyline(res).Zip(e.Polyline(res).Skip(1))).Where(s => s.First != s.Second).ToArray();

        // Ближайшая точка границы: затравка на отрезках, затем два прохода по соседям.
        int[] owner = [.. Enumerable.Repeat(-1, n)];
        var near = new (double X, double Y)[n];
        // Holds squared distance until the parity pass. Owner is the nearest segment (-1 if none),
        // and near is its closest point.
        double[] depth = [.. Enumerable.Repeat(double.MaxValue, n)];
        (double X, double Y) Centre(int q) => (ox + (q % nx + 0.5) * res, oy + (q / nx + 0.5) * res);
        void Try(int q, int s)
        {
            var ((ax, ay), (bx, by)) = seg[s];
            var (x, y) = Centre(q);
            double t = Math.Clamp(((x - ax) * (bx - ax) + (y - ay) * (by - ay)) / ((bx - ax) * (bx - ax) + (by - ay) * (by - ay)), 0, 1);
            double px = ax + (bx - ax) * t, py = ay + (by - ay) * t, d = (px - x) * (px - x) + (py - y) * (py - y);
            if (d < depth[q]) (depth[q], owner[q], near[q]) = (d, s, (px, py));
        }
        // With m = 2 × Manhattan length in pixels + 1, samples lie at most half a pixel apart.
        foreach (var (s, ((ax, ay), (bx, by))) in seg.Index())
            for (int k = 0, m = (int)((Math.Abs(bx - ax) + Math.Abs(by - ay)) / res * 2) + 1; k <= m; k++)
                Try((int)((ax + (bx - ax) * k / m - ox) / res) + (int)((ay + (by - ay) * k / m - oy) / res) * nx, s);
        // d = -1 sweeps forward and d = +1 backward. Each pixel tries the owners of its four
        // already visited neighbours.
        foreach (int d in new[] { -1, 1 })
            for (int q = 0; q < n; q++)
            {
                int i = d < 0 ? q % nx : nx - 1 - q % nx, j = d < 0 ? q / nx : ny - 1 - q / nx;
                foreach (var (k, l) in new[] { (i + d, j), (i + d, j + d), (i, j + d), (i - d, j + d) })
                    if (k >= 0 && l >= 0 && k < nx && l < ny && owner[k + l * nx] >= 0) Try(i + j * nx, owner[k + l * nx]);
            }
        // Чёт-нечёт по строкам: снаружи глубина 0.
        for (int j = 0; j < ny; j++)
        {
            double y = oy + (j + 0.5) * res;
            // The half-open test counts a shared vertex once. With crossings at x = 2 and 8, a
            // pixel at x = 5 has one crossing to its left and is inside.
            double[] cross = [.. seg.Where(s => s.First.Y > y != s.Second.Y > y)
                .Select(s => s.First.X + (y - s.First.Y) * (s.Second.X - s.First.X) / (s.Second.Y - s.First.Y))];
            for (int i = 0; i < nx; i++)
                depth[i + j * nx] = cross.Count(c => c < ox + (i + 0.5) * res) % 2 == 1 ? Math.Sqrt(depth[i + j * nx]) : 0;
        }
        // Ось штриха — между соседями со встречными (>120°) направлениями к границе.
        List<(double Width, double X, double Y)> ridge = [];
        // Border pixels have depth 0, so the depth[q] test stops r from wrapping a row or leaving
        // the array. A dot product below -0.5·|u|·|v| means the directions to the boundary differ
        // by over 120°.
        for (int q = 0; q < n; q++)
            foreach (int r in new[] { q + 1, q + nx })
                if (depth[q] > 0 && depth[r] > 0 && (Centre(q), Centre(r), near[q], near[r]) is var (p, o, a, b)
                    && (a.X - p.X) * (b.X - o.X) + (a.Y - p.Y) * (b.Y - o.Y) < -0.5 * depth[q] * depth[r])
                    ridge.Add((double.Hypot(a.X - b.X, a.Y - b.Y), (a.X + b.X) / 2, (a.Y + b.Y) / 2));
        if (ridge.Count == 0)
            throw new ArgumentException($"Силуэт тоньше шага растра {res} мм: задайте resolution мельче.", nameof(resolution));
        var thin = ridge.MinBy(r => r.Width);
        // A narrowest width of 2 gives default offsets of 0.25, 0.5, 0.75, 0.9, 1.1, 1.25 and 1.5.
        double[] table = offsets is { Length: > 0 } ? offsets
            : [.. new[] { 0.25, 0.5, 0.75, 0.9, 1.1, 1.25, 1.5 }.Select(k => Math.Round(k * thin.Width / 2, 3)).Where(c => c > 0).Distinct()];
        // Stroke width is the median ridge width, taken at Count/2 after sorting; regions are the
        // pieces at offset 0.
        return new(res, ridge.Select(r => r.Width).Order().ElementAt(ridge.Count / 2), thin.Width, thin.X, thin.Y,
            Pieces(depth, nx, 0), [.. table.Select(c => (c, Pieces(depth, nx, c)))]);
    }

    /// <summary>
    /// Counts 4-connected pieces of pixels deeper than offset; ++count &gt; 0 only increments. Row
    /// wrap of c ± 1 is harmless, since border depth is 0 and offsets are never negative.
    /// </summary>
    private static int Pieces(double[] depth, int nx, double offset)
    {
        var seen = new bool[depth.Length];
        var stack = new Stack<int>();
        int count = 0;
        for (int s = 0; s < depth.Length; s++)
            if (!seen[s] && depth[s] > offset && ++count > 0)
                for (stack.Push(s); stack.TryPop(out int c);)
                    if (c >= 0 && c < depth.Length && !seen[c] && depth[c] > offset)
                    {
                        seen[c] = true;
                        foreach (int k in new[] { c - 1, c + 1, c - nx, c + nx }) stack.Push(k);
                    }
        return count;
    }
}
