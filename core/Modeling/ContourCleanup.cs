namespace Kompas.Mcp.Core.Modeling;

/// <summary>Чистка контура: примитивы короче порога выбрасываются, соседи смыкаются.</summary>
public static class ContourCleanup
{
    public static ContourCleanupResult Apply(IReadOnlyList<SketchEntity> entities, double minSegment)
    {
        if (!(minSegment > 0)) return new(entities, minSegment, entities.Count);
        var list = entities.ToList();
        while (Shortest(list, minSegment) is var (i, k) && i >= 0)
        {
            SketchEntity e = list[i];
            if (e.Type == "polyline")
            {
                Snap(list, e.Points[k], e.Points[(k + 1) % e.Points.Count]);
                var p = list[i].Points.Where((q, j) => j == 0 || !Near(q, list[i].Points[j - 1])).ToList();
                if (e.Closed && p.Count > 1 && Near(p[0], p[^1])) p.RemoveAt(p.Count - 1);
                if (p.Count < (e.Closed ? 3 : 2)) list.RemoveAt(i);
                else list[i] = list[i] with { Points = p };
            }
            else
            {
                list.RemoveAt(i);
                SketchEdge edge = e.Edges().First();
                Snap(list, edge.A, edge.B);
            }
        }
        return new(list, minSegment, entities.Count);
    }

    /// <summary>Первый короткий примитив (отрезок, дуга) или сторона ломаной: (номер, номер стороны); нет — (−1, 0).</summary>
    private static (int, int) Shortest(List<SketchEntity> list, double min)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Type is not ("line" or "arc" or "polyline")) continue;
            int k = list[i].Edges().Select((e, j) => (e, j)).FirstOrDefault(x => x.e.Length < min, (default, -1)).Item2;
            if (k >= 0) return (i, k);
        }
        return (-1, 0);
    }

    /// <summary>Концы a и b выброшенного сходятся в одну точку: в конец дуги, если он там есть (дугу не сдвинуть), иначе в середину.</summary>
    private static void Snap(List<SketchEntity> list, (double X, double Y) a, (double X, double Y) b)
    {
        var arcEnds = list.Where(e => e.Type == "arc").SelectMany(e => e.Anchors().Skip(1)).ToList();
        (double X, double Y) target = arcEnds.FirstOrDefault(p => Near(p, a) || Near(p, b), ((a.X + b.X) / 2, (a.Y + b.Y) / 2));
        for (int i = 0; i < list.Count; i++)
            if (list[i].Type is "line" or "polyline")
                list[i] = list[i] with { Points = [.. list[i].Points.Select(p => Near(p, a) || Near(p, b) ? target : p)] };
    }

    private static bool Near((double X, double Y) p, (double X, double Y) q) => Math.Abs(p.X - q.X) + Math.Abs(p.Y - q.Y) < 1e-6;
}
