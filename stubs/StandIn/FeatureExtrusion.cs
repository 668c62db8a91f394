// Stand-in КОМПАС: выдавливание.
using Kompas6Constants;

namespace Kompas.StandIn;

public sealed partial class FeatureExtrusion : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        Sketch sketch = SketchAt(0);
        IReadOnlyList<Contour> contours = Loops(sketch);
        Frame f = sketch.Frame;
        int sign = Forward != Cut ? 1 : -1;
        // Only through-all and up-to-surface get their own handling here. Every other end type,
        // such as up to a vertex or to the nearest surface, falls back to Расстояние 1, unlike
        // КОМПАС, which honours each of them.
        double depth = EndType == ksEndTypeEnum.etThroughAll ? double.MaxValue : 0;
        if (EndType == ksEndTypeEnum.etUpToSurfaceTo)
        {
            if (Refs.ElementAtOrDefault(1)?.Index is not { } i || i < 0 || i >= model.Faces.Count) throw Fail($"Грань «до» не найдена.");
            Face face = model.Faces[i].Face;
            Vec3 c = f.Point(contours[0].Moments.Centre);
            double along = face.Kind == FaceKind.Plane && Math.Abs(face.Direction.Dot(f.Z)) > 1e-9
                ? (face.Point - c).Dot(face.Direction) / f.Z.Dot(face.Direction) : (face.Centre - c).Dot(f.Z);
            (sign, depth) = (along < 0 ? -1 : 1, Math.Abs(along));
        }
        else if (depth == 0) depth = Positive("Расстояние 1");
        if (depth == double.MaxValue && !Cut || depth <= Tol) throw Fail($"Глубина выдавливания не определена.");
        double outer = Value("Толщина стенки 1"), inner = Value("Толщина стенки 2");
        bool thin = outer + inner > 0;
        foreach (Body? body in Cut ? model.Bodies : [null!])
        {
            (double from, double length) = (0, depth);
            if (body is not null)
            {
                (double lo, double hi) = Extent(body.Box(), f.Origin, f.Z * sign);
                (from, length) = (Math.Max(0, lo), Math.Min(depth, hi) - Math.Max(0, lo));
                if (length <= Tol) continue;
            }
            foreach (Contour c in contours)
            {
                Prism piece = Extruded(f, thin ? Offset(c, outer) : c, sign, from, length, Cut != (!thin && Hole(contours, c)));
                foreach (Body b in body is null ? Add(model, piece, false) : Touch(body.Box(), piece.Box()) ? [body] : [])
                {
                    if (Cut) Put(b, piece);
                    if (thin) Put(b, Extruded(f, Offset(c, -inner), sign, from, length, !Cut));
                }
            }
        }
    }

    internal static Contour Offset(Contour c, double d)
    {
        List<Segment> s = [];
        foreach (Segment g in c.Segments)
        {
            Vec3 t = g.Tangent(0.5), side = new(t.Y, -t.X, 0);
            double r = g.IsArc ? g.Radius + d * Math.Sign(g.Sweep) : 0;
            if (!g.IsArc) s.Add(g with { A = g.A + side * d, B = g.B + side * d });
            else if (r > Tol) s.Add(g with { A = g.Centre + (g.A - g.Centre) * (r / g.Radius), B = g.Centre + (g.B - g.Centre) * (r / g.Radius) });
        }
        int n = s.Count;
        for (int i = 0, j; i < n; i++)
            if (!s[i].IsArc && !s[j = (i + 1) % n].IsArc && Cross(s[i], s[j]) is { } p) (s[i], s[j]) = (s[i] with { B = p }, s[j] with { A = p });
        return new([.. s.SelectMany((g, i) => (s[(i + 1) % n].A - g.B).Length() > Tol ? [g, new Segment(g.B, s[(i + 1) % n].A)] : new[] { g })]);
    }

    private static Vec3? Cross(Segment a, Segment b)
    {
        Vec3 u = a.B - a.A, v = b.B - b.A;
        double den = u.X * v.Y - u.Y * v.X;
        return Math.Abs(den) < 1e-12 ? null : a.A + u * (((b.A.X - a.A.X) * v.Y - (b.A.Y - a.A.Y) * v.X) / den);
    }
}
