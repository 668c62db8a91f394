// Stand-in КОМПАС: операция детали.
using System.Text.Json.Serialization;
using Kompas6Constants;
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.StandIn;

public abstract partial class FeatureOperation : Feature
{
    protected const double Tol = 1e-6;

    private static readonly string[] Titles = ("Элемент выдавливания|Вырезать выдавливанием|Элемент вращения|Вырезать вращением|"
        + "Кинематический элемент|Вырезать кинематически|Элемент по сечениям|Вырезать по сечениям|Скругление|Фаска|Оболочка|"
        + "Ребро жёсткости|Уклон|Массив по сетке|Массив по концентрической сетке|Зеркальный массив|Зеркально отразить тело|Отверстие|"
        + "Отверстие с цековкой|Отверстие с зенковкой|Коническое отверстие|Условное обозначение резьбы|Параллелепипед|Цилиндр|Шар|Конус").Split('|');

    public ksObj3dTypeEnum Kind { get; set; }

    [JsonIgnore]
    public List<(Body Body, Piece Piece)> Made { get; } = [];

    protected bool Cut => Kind is o3d_cutExtrusion or o3d_cutRotated or o3d_cutEvolution or o3d_cutLoft;
    protected bool Forward => Direction != ksDirectionTypeEnum.dtReverse;
    private string Title => Titles[Kind - o3d_bossExtrusion];

    public static FeatureOperation New(ksObj3dTypeEnum type)
    {
        (FeatureOperation Op, string Sizes) kind = type switch
        {
            < o3d_bossExtrusion or > o3d_cone => throw new ArgumentException($"Операция вида {type} не поддерживается."),
            <= o3d_cutExtrusion => (new FeatureExtrusion(), "Расстояние 1|Толщина стенки 1|Толщина стенки 2"),
            <= o3d_cutRotated => (new FeatureRotation(), "Угол 1"),
            <= o3d_cutEvolution => (new FeatureSweep(), ""),
            <= o3d_cutLoft => (new FeatureLoft(), ""),
            <= o3d_chamfer => (new FeatureBlend(), type == o3d_fillet ? "Радиус" : "Длина 1"),
            o3d_shellOperation => (new FeatureShell(), "Толщина"),
            o3d_ribOperation => (new FeatureRib(), "Толщина|Угол уклона"),
            o3d_incline => (new FeatureDraft(), "Угол уклона"),
            <= o3d_mirrorAllOperation => (new FeaturePattern(), type <= o3d_circularCopy ? "Количество|Шаг" : ""),
            <= o3d_holeConic => (new FeatureHole(), "Диаметр|Глубина|" + type switch
            {
                o3d_holeCounterbore => "Диаметр цековки|Глубина цековки",
                o3d_holeCountersink => "Диаметр зенковки|Угол зенковки",
                o3d_holeConic => "Угол конуса",
                _ => "",
            }),
            o3d_thread => (new FeatureThread(), "Номинальный диаметр|Шаг|Длина"),
            _ => (new FeaturePrimitive(), "X|Y|Z|" + (type == o3d_block ? "Длина|Ширина|" : "Диаметр|") + (type == o3d_sphere ? "" : "Высота")),
        };
        FeatureOperation op = kind.Op;
        op.Kind = type;
        foreach (string note in kind.Sizes.Split('|', StringSplitOptions.RemoveEmptyEntries)) op.Param(note, "0");
        return op;
    }

    public override void Build(Model3D model)
    {
        if (Name.Length == 0) Name = $"{Title}:{model.Features.Count(f => f is FeatureOperation o && o.Title == Title)}";
        Made.Clear();
        try { Make(model); }
        catch (Exception e) when (e is InvalidOperationException or ArgumentException) { Error = e.Message; }
    }

    protected abstract void Make(Model3D model);

    protected static InvalidOperationException Fail(FormattableString text) => new(FormattableString.Invariant(text));

    protected List<Body> Add(Model3D model, Piece piece, bool cut)
    {
        // Bodies are picked by touching bounding boxes, so a piece merges into a body its solid
        // never meets; a real boolean joins only where solids overlap.
        List<Body> hit = [.. model.Bodies.Where(b => Touch(b.Box(), piece.Box()))];
        if (!cut && hit.Count == 0) model.Bodies.Add(new Body { Name = $"Тело:{model.Bodies.Count + 1}" });
        hit = cut ? hit : [hit.FirstOrDefault() ?? model.Bodies[^1]];
        hit.ForEach(b => Put(b, piece));
        return hit;
    }

    protected void Put(Body body, Piece piece)
    {
        body.Pieces.Add(piece);
        Made.Add((body, piece));
    }

    protected Sketch SketchAt(int n) => Refs.ElementAtOrDefault(n)?.Node is Sketch { Excluded: false, Error: "" } s
        ? s : throw Fail($"Эскиз опоры удалён, исключён из расчёта или с ошибкой.");

    // отверстия в профиле — после внешних контуров: их кусок ложится в тело внешнего
    protected IReadOnlyList<Contour> Loops(Sketch s) => s.Contours() is { Count: > 0 } c ? [.. c.OrderBy(x => Hole(c, x))] : throw Fail($"В эскизе «{s.Name}» нет замкнутого контура.");

    // Контур внутри нечётного числа других — отверстие в профиле: его кусок со знаком наоборот.
    protected static bool Hole(IReadOnlyList<Contour> all, Contour c) => all.Count(o => o != c && o.Depth(c.Polygon[0].X, c.Polygon[0].Y) > 0) % 2 == 1;

    protected static Vec3 V(double[] p) => new(p[0], p[1], p[2]);

    protected double Positive(string note) => Value(note) is var v && v > 0 ? v : throw Fail($"«{note}» должен быть больше нуля, задано {v}.");

    protected static Prism Extruded(Frame frame, Contour contour, int sign, double from, double height, bool cut) => sign > 0
        ? new(frame with { Origin = frame.Point(0, 0, from) }, contour, height, cut)
        : new(new Frame(frame.Point(0, 0, -from), frame.X, -frame.Y, -frame.Z), contour.Mapped(v => v with { Y = -v.Y }, true), height, cut);

    protected static (double Lo, double Hi) Extent(Box3 box, Vec3 o, Vec3 d)
    {
        double lo = -o.Dot(d), hi = lo;
        for (int k = 0; k < 3; k++)
            (lo, hi) = (lo + Math.Min(box.Min[k] * d[k], box.Max[k] * d[k]), hi + Math.Max(box.Min[k] * d[k], box.Max[k] * d[k]));
        return (lo, hi);
    }

    protected static Frame Along(Vec3 o, Vec3 z)
    {
        Frame f = Frame.Of(o, z, Math.Abs(z.Unit().X) < 0.9 ? Vec3.Axis(0) : Vec3.Axis(1));
        return new(o, f.Y, f.Z, f.X);
    }

    protected static bool Inside(Body body, Vec3 p) => body.Pieces.Any(x => !x.Cut && x.Depth(p) > 1e-7) && !body.Pieces.Any(x => x.Cut && x.Depth(p) > 1e-7);

    protected static Vec3 DatumDir(ksObj3dTypeEnum? datum) => datum switch
    {
        o3d_axisOX or o3d_axisOY or o3d_axisOZ => Vec3.Axis(datum - o3d_axisOX ?? 0),
        { } plane when SketchKinds.PlaneFrame(plane) is { } f => f.Z,
        _ => throw Fail($"Нет базовой плоскости или оси."),
    };

    protected static List<Segment> Curves(Sketch sketch) => [.. sketch.Objects.Select(o => o switch
    {
        SketchLine { Style: not 3 } l => Segment.Line(l.X1, l.Y1, l.X2, l.Y2),
        SketchArc a => Segment.Arc(a.Xc, a.Yc, a.Radius, a.Angle1 * Math.PI / 180, a.Sweep * Math.PI / 180),
        _ => null,
    }).OfType<Segment>()];

    // на поверхности грани и на самой грани: на границе её куска (у сетки глубины нет — ей хватает поверхности)
    protected static (Body Body, Face Face)? FaceAt(Model3D model, Vec3 p, FaceKind kind) => model.Faces
        .Where(f => f.Face.Kind == kind && Math.Abs(kind == FaceKind.Plane ? f.Face.Direction.Unit().Dot(p - f.Face.Point)
            : (p - f.Face.Origin - f.Face.Direction.Unit() * f.Face.Direction.Unit().Dot(p - f.Face.Origin)).Length() - f.Face.Radius) < 1e-4
            && f.Body.Pieces[f.Face.Piece] is var piece && (piece is Mesh || Math.Abs(piece.Depth(p)) < 1e-4))
        .OrderBy(f => (f.Face.Centre - p).Length()).Cast<(Body, Face)?>().FirstOrDefault();

    protected static string At(Vec3 p) => FormattableString.Invariant($"({p.X:0.###}, {p.Y:0.###}, {p.Z:0.###})");

    protected static bool Touch(Box3 a, Box3 b) => !a.IsEmpty && !b.IsEmpty && Enumerable.Range(0, 3).All(k => a.Min[k] <= b.Max[k] + Tol && b.Min[k] <= a.Max[k] + Tol);
}
