/*
 * Cleans a sketch contour in repeated passes: each pass finds the first edge shorter than
 * minSegment, drops its line or arc, snaps points Near that edge's ends to one spot, and prunes
 * degenerate polylines.
 */
using static Kompas.Mcp.Core.Modeling.SketchEdge;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Чистка контура: короткие примитивы выбрасываются, соседи смыкаются.</summary>
public static class ContourCleanup
{
    public static ContourCleanupResult Apply(IReadOnlyList<SketchEntity> entities, double minSegment)
    {
        var list = entities.ToList();
        // A minSegment of zero or less skips the loop; the default (-1, -1) ends it once no short
        // edge is left.
        while (minSegment > 0 && list.Select((e, i) => (i, k: e.Type is "line" or "arc" or "polyline"
            ? e.Edges().ToList().FindIndex(d => d.Length < minSegment) : -1)).FirstOrDefault(x => x.k >= 0, (i: -1, k: -1)) is (>= 0 and var i, var k))
        {
            SketchEdge cut = list[i].Edges().ElementAt(k);
            // A polyline is kept, and its short edge vanishes when both ends snap together and the
            // duplicate points are merged below.
            if (list[i].Type != "polyline") list.RemoveAt(i);
            // Концы выброшенного сходятся в конец дуги (дугу не сдвинуть), иначе в середину.
            var to = list.Where(e => e.Type == "arc").SelectMany(e => e.Anchors().Skip(1))
                .FirstOrDefault(p => Near(p, cut.A) || Near(p, cut.B), ((cut.A.X + cut.B.X) / 2, (cut.A.Y + cut.B.Y) / 2));
            list = [.. list.Select(e =>
            {
                if (e.Type is not ("line" or "polyline")) return e;
                var p = e.Points.Select(q => Near(q, cut.A) || Near(q, cut.B) ? to : q).ToList();
                if (e.Type == "polyline") p = [.. p.Where((q, j) => j == 0 || !Near(q, p[j - 1]))];
                if (e is { Type: "polyline", Closed: true } && p.Count > 1 && Near(p[0], p[^1])) p.RemoveAt(p.Count - 1);
                return e with { Points = p };
            })];
            list.RemoveAll(e => e.Type == "polyline" && e.Points.Count < (e.Closed ? 3 : 2));
        }
        return new(list, minSegment, entities.Count);
    }
}
