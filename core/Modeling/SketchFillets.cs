/*
 * Handles fillet entities, which mark a corner point and a radius. WithDimensions adds a radius
 * dimension for each fillet that has no dimension yet, but only after Resolve confirms every
 * fillet fits. Resolve replaces each fillet with a tangent arc and trims the two straight edges
 * meeting at the corner back to the tangent points.
 */
using static Kompas.Mcp.Core.Modeling.SketchEdge;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Скругления fillet: радиус — размер дуги, её строит решатель КОМПАС.</summary>
public static class SketchFillets
{
    public static bool Any(IReadOnlyList<SketchEntity> entities) => entities.Any(e => e.Type == "fillet");

    /// <summary>Размеры и радиусы скруглений; скругление не по углу — отказ до правки эскиза.</summary>
    public static IReadOnlyList<SketchDimensionInput>? WithDimensions(IReadOnlyList<SketchEntity> entities, IReadOnlyList<SketchDimensionInput>? dimensions) =>
        Any(entities) && Resolve(entities) is not null
            ? [.. dimensions ?? [], .. entities.Select((e, i) => (e, i)).Where(f => f.e.Type == "fillet" && dimensions?.Any(d => d.Entity == f.i) != true)
                .Select(f => new SketchDimensionInput { Kind = "radius", Entity = f.i, Value = f.e.Radius })]
            : dimensions;

    // fillet — дуга, отрезки угла укорочены до касания.
    internal static List<SketchEdge>[] Resolve(IReadOnlyList<SketchEntity> entities)
    {
        // Keeps one edge list per entity so indices line up with entities and trimmed legs stay in
        // place.
        var parts = entities.Select(e => e.Edges().ToList()).ToArray();
        for (int f = 0; f < parts.Length; f++)
        {
            // Fillets are handled in entity order, so a later fillet sees edges already trimmed by
            // earlier ones.
            if (entities[f].Type != "fillet") continue;
            var (c, r) = (entities[f].Points[0], entities[f].Radius);
            // Legs are straight edges from any entity with an end at the corner. Taking three lets
            // a third leg push the count past 2, which is then refused.
            var legs = parts.SelectMany((edges, i) => edges.Select((e, k) => (i, k, e)).Where(l => l.e.Arc is null && (Near(l.e.A, c) || Near(l.e.B, c)))).Take(3).ToList();
            // Builds unit vectors from the corner toward each leg's far end and keeps the leg
            // length L.
            var u = legs.Select(l => Near(l.e.A, c) ? l.e.B : l.e.A).Select(p => (X: p.X - c.X, Y: p.Y - c.Y, L: double.Hypot(p.X - c.X, p.Y - c.Y)))
                .Select(v => (X: v.X / v.L, Y: v.Y / v.L, v.L)).ToArray();
            // half is half the angle between the legs. t = r/tan(half) is the distance from the
            // corner to each tangent point, so a right angle gives half 45° and t = r.
            double half = legs.Count == 2 ? Math.Acos(Math.Clamp(u[0].X * u[1].X + u[0].Y * u[1].Y, -1, 1)) / 2 : 0, t = r / Math.Tan(half);
            // Refuses a leg count other than two (half stays 0), legs pointing the same way,
            // collinear opposite legs, and any leg shorter than t.
            if (half < 1e-6 || Math.PI / 2 - half < 1e-6 || u.Any(v => v.L < t - 1e-9))
                throw new ArgumentException(FormattableString.Invariant(
                    $"fillet [{f}]: радиус {r} не помещается в угол ({c.X}, {c.Y}) — там должны сходиться два отрезка этого вызова."));
            var tan = u.Select(v => (X: c.X + v.X * t, Y: c.Y + v.Y * t)).ToArray();
            // Moves the leg end that sits at the corner to its tangent point, writing it back into
            // parts.
            for (int k = 0; k < 2; k++)
                parts[legs[k].i][legs[k].k] = Near(legs[k].e.A, c) ? legs[k].e with { A = tan[k] } : legs[k].e with { B = tan[k] };
            // The center lies on the bisector u0+u1 at r/sin(half) from the corner. For corner
            // (0,0), legs along +x and +y and r 2, this gives b (1,1), d 2 and center (2,2).
            double bx = u[0].X + u[1].X, by = u[0].Y + u[1].Y, d = r / Math.Sin(half) / double.Hypot(bx, by);
            (double X, double Y) o = (c.X + bx * d, c.Y + by * d);
            // Angle of each tangent point as seen from the center, in degrees.
            double[] deg = [.. tan.Select(p => Math.Atan2(p.Y - o.Y, p.X - o.X) * 180 / Math.PI)];
            // Chooses the start so the counterclockwise sweep is the short arc. In the example the
            // angles are -90 and 180, the raw difference 270 gives s=1, and the arc runs from 180
            // to -90, a sweep of 90.
            int s = ((deg[1] - deg[0]) % 360 + 360) % 360 < 180 ? 0 : 1;
            // The fillet's own empty edge list becomes the single arc.
            parts[f] = [new(tan[s], tan[1 - s], (o, r, deg[s], deg[1 - s]))];
        }
        return parts;
    }
}
