// Stand-in КОМПАС: вид чертежа, проекция кусков модели в его СК, не КОМПАС.
using System.Text.Json.Serialization;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Вид: рёбра модели, спроецированные по Axes (СК вида в СК модели), и положенные на него объекты.</summary>
public sealed partial class View : IView
{
    public int Number { get; set; }
    public string Name { get; set; } = "Системный вид";
    public string Label { get; set; } = "";
    public double X { get; set; }
    public double Y { get; set; }
    public double Scale { get; set; } = 1;
    public bool HiddenLinesVisible { get; set; }
    public string SourceFileName { get; set; } = "";
    public Frame Axes { get; set; } = Frame.World;
    public List<SketchObject> Objects { get; set; } = [];

    [JsonIgnore]
    internal Document2D? Doc { get; set; }

    public IDrawingContainer DrawingContainer => new SketchCanvas(Objects, null);

    public double[] ProjectPoint(double x, double y, double z) => Axes.Local(new(x, y, z)) is var p ? [p.X, p.Y] : [];

    public ISymbol2D AddSymbol(ksSymbol2DTypeEnum type, double[] points, string text, int style, double angle, IDrawingObject? baseObject)
    {
        var m = new DrawingMark { SymbolType = type, Points = points, Text = text, Style = style, Angle = angle, Base = (SketchObject?)baseObject };
        Objects.Add(m);
        m.Owner = new SketchCanvas(Objects, null);
        return m;
    }

    public IView? AddSectionView(double[] points, string label, bool section, bool rightArrows, double x, double y, double scale)
    {
        var model = Model();
        List<Vec3> p = [.. Enumerable.Range(0, points.Length / 2).Select(i => Axes.Point(points[2 * i], points[2 * i + 1]))];
        var look = Axes.Z.Cross((p[1] - p[0]).Unit()) * (rightArrows ? -1 : 1);
        // the section is turned as the view that looks the same way: the base view's frame turned 90° until it faces -look
        var view = new View
        {
            Number = Doc!.Views.Max(v => v.Number) + 1, Name = $"{(section ? "Сечение" : "Разрез")} {label}-{label}", Label = label,
            X = x, Y = y, Scale = scale > 0 ? scale : Scale, SourceFileName = SourceFileName, Axes = Axes.In(Frame.Rotation(Axes.Origin, look.Cross(Axes.Z), Math.PI / 2)), Doc = Doc,
        };
        for (int i = 0; i + 1 < p.Count && model is not null; i++)
        {
            var (u, len) = ((p[i + 1] - p[i]).Unit(), (p[i + 1] - p[i]).Length());
            foreach (var b in model.Bodies)
                if (b.Section(Frame.Of(p[i], u, Axes.Z)) is { Box: var box } && (box.Max - p[i]).Dot(u) is var t2 && (box.Min - p[i]).Dot(u) is var t1
                    && Math.Max(t1, t2) >= 0 && Math.Min(t1, t2) <= len)
                {
                    // The section is shown as a hatched rectangle around each body's cut, not as
                    // the cut's actual outline, unlike a КОМПАС section, which hatches the cut
                    // shape itself.
                    Vec3 a = view.Axes.Local(box.Min), c = view.Axes.Local(box.Max);
                    view.Objects.Add(new DrawingMark { SymbolType = ksSymbol2DTypeEnum.ksHatch, Points = [a.X, a.Y, c.X, a.Y, c.X, c.Y, a.X, c.Y, a.X, a.Y] });
                }
        }
        if (view.Objects.Count == 0) return null;
        if (!section) view.Project(model!, q => (q - p[0]).Dot(look) > -1e-6);
        Objects.Add(new DrawingMark { SymbolType = ksSymbol2DTypeEnum.ksCutLine, Points = points, Text = label, Style = rightArrows ? 1 : 0 });
        Doc.Views.Add(view);
        return view;
    }

    public void Delete()
    {
        Doc!.Views.Remove(this);
        Doc.Views.ForEach(v => v.Objects.RemoveAll(o => Label != "" && o is DrawingMark { SymbolType: ksSymbol2DTypeEnum.ksCutLine } m && m.Text == Label));
    }

    internal Model3D? Model() => Document.Read(SourceFileName) is Document3D d ? d.TopPart : null;

    // model edges (on keep's side) in view coordinates; hidden ones dashed (style 4) or left out
    internal void Project(Model3D model, Func<Vec3, bool>? keep = null)
    {
        var tris = model.Bodies.SelectMany(b => b.Triangles()).Where(t => keep?.Invoke((t.A + t.B + t.C) / 3) != false).ToList();
        HashSet<string> seen = [];
        // a cylinder's outline: the two generators seen edge-on (a full cylinder is area / 2πR long)
        var outlines = model.Bodies.SelectMany(b => b.Faces()).Where(f => f.Kind == FaceKind.Cylinder && f.Direction.Unit().Cross(Axes.Z).Length() > 1e-9)
            .SelectMany(f => (f.Direction.Unit() * (f.Area / (4 * Math.PI * f.Radius)), f.Direction.Cross(Axes.Z).Unit() * f.Radius) is var (h, o)
                ? new[] { o, -o }.Select(o => new Edge(EdgeKind.Line, f.Centre - h + o, f.Centre + h + o, f.Centre + o, 2 * h.Length(), -1, -1, 0)) : []);
        // An edge is judged hidden or visible as a whole from the ray cast at its middle point, so
        // a partly covered edge is never split as it is in КОМПАС views.
        foreach (var (e, hidden) in model.Bodies.SelectMany(b => b.Edges()).Concat(outlines).Where(e => keep?.Invoke(e.Middle) != false)
            .Select(e => (e, tris.Any(t => Hit(e.Middle, Axes.Z, t)))).OrderBy(h => h.Item2).ThenByDescending(h => h.e.Length))
        {
            if (hidden && !HiddenLinesVisible) continue;
            Vec3 n = Axes.LocalDir(e.Axis), c = Axes.Local(e.Centre);
            if (e.Kind != EdgeKind.Line && Math.Abs(n.Z) > 1 - 1e-9)
            {
                double a1 = Deg(Axes.Local(e.Start) - c), a2 = Deg(Axes.Local(e.End) - c);
                Add(e.Kind == EdgeKind.Circle ? new SketchCircle { Xc = c.X, Yc = c.Y, Radius = e.Radius }
                    : new SketchArc { Xc = c.X, Yc = c.Y, Radius = e.Radius, Angle1 = n.Z > 0 ? a1 : a2, Angle2 = n.Z > 0 ? a2 : a1 });
                continue;
            }
            // A circle or arc that does not face the view is drawn as a chain of line segments
            // through its points, where КОМПАС draws an ellipse or an elliptic arc.
            List<Vec3> q = [.. e.Points().Select(w => Axes.Local(w) with { Z = 0 })];
            var far = q.MaxBy(w => (w - q[0]).Length());
            if ((far - q[0]).Length() < 1e-9) continue;
            var d = (far - q[0]).Unit();
            if (q.All(w => Math.Abs((w - q[0]).Cross(d).Z) < 1e-6))
            {
                var (lo, hi) = (q.MinBy(w => (w - q[0]).Dot(d)), q.MaxBy(w => (w - q[0]).Dot(d)));
                q = [lo, hi];
            }
            for (int i = 0; i + 1 < q.Count; i++)
                Add(new SketchLine { X1 = q[i].X, Y1 = q[i].Y, X2 = q[i + 1].X, Y2 = q[i + 1].Y, Style = hidden ? 4 : 1 });
        }

        // a line lying on one already drawn (a rim seen edge-on, a hidden line under a visible one) is not drawn again
        void Add(SketchObject o)
        {
            if (!(o is SketchLine n && Objects.OfType<SketchLine>().Any(l => On(l, n.X1, n.Y1) && On(l, n.X2, n.Y2))) && seen.Add(o.GetType().Name + string.Join(",", o.Outline().Select(v => FormattableString.Invariant($"{Math.Round(v.X, 4) + 0.0};{Math.Round(v.Y, 4) + 0.0}")).Order())))
                Objects.Add(o);
        }
    }

    private static bool On(SketchLine l, double x, double y) =>
        double.Hypot(x - l.X1, y - l.Y1) + double.Hypot(x - l.X2, y - l.Y2) - double.Hypot(l.X2 - l.X1, l.Y2 - l.Y1) < 1e-6;

    private static double Deg(Vec3 v) => Math.Atan2(v.Y, v.X) * 180 / Math.PI;

    // ray from the edge towards the viewer crosses a triangle (Möller–Trumbore)
    private static bool Hit(Vec3 o, Vec3 d, Triangle t)
    {
        Vec3 e1 = t.B - t.A, e2 = t.C - t.A, h = d.Cross(e2), s = o - t.A, q = s.Cross(e1);
        double a = e1.Dot(h), u = s.Dot(h) / a, v = d.Dot(q) / a;
        return Math.Abs(a) > 1e-12 && u > 1e-9 && v > 1e-9 && u + v < 1 - 1e-9 && e2.Dot(q) / a > 1e-6;
    }
}
