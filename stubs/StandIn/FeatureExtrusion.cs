// Stand-in КОМПАС: выдавливание эскиза, не сам КОМПАС.
using Kompas6Constants;

namespace Kompas.StandIn;

/// <summary>
/// Выдавливание замкнутых контуров эскиза: на глубину, насквозь (вырез) или до грани; тонкая стенка — наружу
/// («Толщина стенки 1») и внутрь («Толщина стенки 2»). Вырез вперёд идёт против нормали эскиза, внутрь материала.
/// </summary>
public sealed partial class FeatureExtrusion : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        Sketch sketch = SketchAt(0);
        IReadOnlyList<Contour> contours = sketch.Contours();
        if (contours.Count == 0)
            throw new InvalidOperationException("В эскизе нет замкнутого контура.");
        Frame f = sketch.Frame;
        int sign = Forward != Cut ? 1 : -1;
        double depth;
        if (EndType == ksEndTypeEnum.etUpToSurfaceTo)
        {
            // Грань — неограниченная поверхность: глубина до неё по нормали от центра контуров, сторону задаёт она.
            if (Refs.ElementAtOrDefault(1)?.Index is not { } i || i < 0 || i >= model.Faces.Count)
                throw new InvalidOperationException("Грань «до» не найдена.");
            Face face = model.Faces[i].Face;
            Vec3 c = f.Point(contours[0].Moments.Centre);
            double along = face.Kind == FaceKind.Plane && Math.Abs(face.Direction.Dot(f.Z)) > 1e-9
                ? (face.Point - c).Dot(face.Direction) / f.Z.Dot(face.Direction)
                : (face.Centre - c).Dot(f.Z);
            (sign, depth) = (along < 0 ? -1 : 1, Math.Abs(along));
        }
        else
            depth = EndType == ksEndTypeEnum.etThroughAll ? double.MaxValue : Positive("Расстояние 1");
        if (depth == double.MaxValue && !Cut || depth <= Tol)
            throw new InvalidOperationException("Глубина выдавливания не определена.");
        double outer = Value("Толщина стенки 1"), inner = Value("Толщина стенки 2");
        // Вырез в каждом теле — только в пределах тела вдоль направления: вне тел он не убирает ничего.
        foreach (Body body in Cut ? model.Bodies : [null!])
        {
            (double from, double length) = (0, depth);
            if (Cut)
            {
                (double lo, double hi) = Extent(body.Box(), f.Origin, f.Z * sign);
                (from, length) = (Math.Max(0, lo), Math.Min(depth, hi) - Math.Max(0, lo));
                if (length <= Tol)
                    continue;
            }
            foreach (Contour c in contours)
            {
                // Стенка — контур, сдвинутый наружу, без контура, сдвинутого внутрь.
                bool thin = outer + inner > 0;
                Prism piece = Extruded(f, thin ? Offset(c, outer) : c, sign, from, length, Cut);
                List<Body> into = !Cut ? Add(model, piece, false) : Touch(body.Box(), piece.Box()) ? [body] : [];
                foreach (Body b in into)
                {
                    if (Cut)
                        Put(b, piece);
                    if (thin)
                        Put(b, Extruded(f, Offset(c, -inner), sign, from, length, !Cut));
                }
            }
        }
    }

    /// <summary>Контур, сдвинутый наружу на d (внутрь при d &lt; 0): отрезки параллельно, дуги — радиусом, углы — встык.</summary>
    internal static Contour Offset(Contour c, double d)
    {
        List<Segment> s = [];
        foreach (Segment g in c.Segments)
        {
            Vec3 t = g.Tangent(0.5), side = new(t.Y, -t.X, 0);
            double r = g.IsArc ? g.Radius + d * Math.Sign(g.Sweep) : 0;
            if (g.IsArc && r <= Tol)
                continue;
            s.Add(g.IsArc
                ? g with { A = g.Centre + (g.A - g.Centre) * (r / g.Radius), B = g.Centre + (g.B - g.Centre) * (r / g.Radius) }
                : g with { A = g.A + side * d, B = g.B + side * d });
        }
        int n = s.Count;
        for (int i = 0; i < n; i++)
        {
            int j = (i + 1) % n;
            if (!s[i].IsArc && !s[j].IsArc && Cross(s[i], s[j]) is { } p)
                (s[i], s[j]) = (s[i] with { B = p }, s[j] with { A = p });
        }
        // Разрыв у дуги закрывается прямой.
        List<Segment> closed = [];
        for (int i = 0; i < n; i++)
        {
            closed.Add(s[i]);
            if ((s[(i + 1) % n].A - s[i].B).Length() > Tol)
                closed.Add(new Segment(s[i].B, s[(i + 1) % n].A));
        }
        return new Contour(closed);
    }

    private static Vec3? Cross(Segment a, Segment b)
    {
        Vec3 u = a.B - a.A, v = b.B - b.A;
        double den = u.X * v.Y - u.Y * v.X;
        if (Math.Abs(den) < 1e-12)
            return null;
        double t = ((b.A.X - a.A.X) * v.Y - (b.A.Y - a.A.Y) * v.X) / den;
        return a.A + u * t;
    }
}
