// Stand-in КОМПАС: операция детали — общая часть видов, не сам КОМПАС.
using Kompas6Constants;
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.StandIn;

/// <summary>
/// Операция: по эскизам, размерам и опорам кладёт в тела простые куски со знаком (DESIGN.md). Ошибка построения —
/// в <see cref="Feature.Error"/>, куски тогда не кладутся.
/// </summary>
public abstract partial class FeatureOperation : Feature
{
    protected const double Tol = 1e-6;

    private static readonly Dictionary<ksObj3dTypeEnum, (string Title, string Sizes, Func<FeatureOperation> Make)> Kinds = new()
    {
        [o3d_bossExtrusion] = ("Элемент выдавливания", "Расстояние 1|Толщина стенки 1|Толщина стенки 2", () => new FeatureExtrusion()),
        [o3d_cutExtrusion] = ("Вырезать выдавливанием", "Расстояние 1|Толщина стенки 1|Толщина стенки 2", () => new FeatureExtrusion()),
        [o3d_bossRotated] = ("Элемент вращения", "Угол 1", () => new FeatureRotation()),
        [o3d_cutRotated] = ("Вырезать вращением", "Угол 1", () => new FeatureRotation()),
        [o3d_bossEvolution] = ("Кинематический элемент", "", () => new FeatureSweep()),
        [o3d_cutEvolution] = ("Вырезать кинематически", "", () => new FeatureSweep()),
        [o3d_bossLoft] = ("Элемент по сечениям", "", () => new FeatureLoft()),
        [o3d_cutLoft] = ("Вырезать по сечениям", "", () => new FeatureLoft()),
        [o3d_fillet] = ("Скругление", "Радиус", () => new FeatureBlend()),
        [o3d_chamfer] = ("Фаска", "Длина 1", () => new FeatureBlend()),
        [o3d_shellOperation] = ("Оболочка", "Толщина", () => new FeatureShell()),
        [o3d_ribOperation] = ("Ребро жёсткости", "Толщина|Угол уклона", () => new FeatureRib()),
        [o3d_incline] = ("Уклон", "Угол уклона", () => new FeatureDraft()),
        [o3d_meshCopy] = ("Массив по сетке", "Количество|Шаг", () => new FeaturePattern()),
        [o3d_circularCopy] = ("Массив по концентрической сетке", "Количество|Шаг", () => new FeaturePattern()),
        [o3d_mirrorOperation] = ("Зеркальный массив", "", () => new FeaturePattern()),
        [o3d_mirrorAllOperation] = ("Зеркально отразить тело", "", () => new FeaturePattern()),
        [o3d_hole] = ("Отверстие", "Диаметр|Глубина", () => new FeatureHole()),
        [o3d_holeCounterbore] = ("Отверстие с цековкой", "Диаметр|Глубина|Диаметр цековки|Глубина цековки", () => new FeatureHole()),
        [o3d_holeCountersink] = ("Отверстие с зенковкой", "Диаметр|Глубина|Диаметр зенковки|Угол зенковки", () => new FeatureHole()),
        [o3d_holeConic] = ("Коническое отверстие", "Диаметр|Глубина|Угол конуса", () => new FeatureHole()),
        [o3d_thread] = ("Условное обозначение резьбы", "Номинальный диаметр|Шаг|Длина", () => new FeatureThread()),
        [o3d_block] = ("Параллелепипед", "X|Y|Z|Длина|Ширина|Высота", () => new FeaturePrimitive()),
        [o3d_cylinder] = ("Цилиндр", "X|Y|Z|Диаметр|Высота", () => new FeaturePrimitive()),
        [o3d_sphere] = ("Шар", "X|Y|Z|Диаметр", () => new FeaturePrimitive()),
        [o3d_cone] = ("Конус", "X|Y|Z|Диаметр|Высота", () => new FeaturePrimitive()),
    };

    public ksObj3dTypeEnum Kind { get; set; }

    /// <summary>Куски, положенные последним построением, с их телами (их копируют массивы).</summary>
    public List<(Body Body, Piece Piece)> Made { get; } = [];

    /// <summary>Вырезает ли операция материал.</summary>
    protected bool Cut => Kind is o3d_cutExtrusion or o3d_cutRotated or o3d_cutEvolution or o3d_cutLoft;

    protected bool Forward => Direction != ksDirectionTypeEnum.dtReverse;

    /// <summary>Новая операция вида <paramref name="type"/> с её размерами «0».</summary>
    public static FeatureOperation New(ksObj3dTypeEnum type)
    {
        if (!Kinds.TryGetValue(type, out var kind))
            throw new ArgumentException($"Операция вида {type} не поддерживается.");
        FeatureOperation op = kind.Make();
        op.Kind = type;
        foreach (string note in kind.Sizes.Split('|', StringSplitOptions.RemoveEmptyEntries))
            op.Param(note, "0");
        return op;
    }

    public override void Build(Model3D model)
    {
        string title = Kinds[Kind].Title;
        if (Name.Length == 0)
            Name = $"{title}:{model.Features.Count(f => f is FeatureOperation o && Kinds[o.Kind].Title == title)}";
        Made.Clear();
        try
        {
            Make(model);
        }
        catch (Exception e) when (e is InvalidOperationException or ArgumentException)
        {
            Error = e.Message;
        }
    }

    /// <summary>Построить куски операции; отказ — InvalidOperationException с текстом ошибки.</summary>
    protected abstract void Make(Model3D model);

    /// <summary>Положить кусок: вырез — в тела, которых он касается; прочее — в первое касающееся тело или новое.</summary>
    protected List<Body> Add(Model3D model, Piece piece, bool cut)
    {
        List<Body> hit = [.. model.Bodies.Where(b => Touch(b.Box(), piece.Box()))];
        if (!cut && hit.Count == 0)
        {
            hit.Add(new Body { Name = $"Тело:{model.Bodies.Count + 1}" });
            model.Bodies.Add(hit[0]);
        }
        hit = cut ? hit : hit[..1];
        hit.ForEach(b => Put(b, piece));
        return hit;
    }

    protected void Put(Body body, Piece piece)
    {
        body.Pieces.Add(piece);
        Made.Add((body, piece));
    }

    /// <summary>Эскиз опоры номер <paramref name="n"/>.</summary>
    protected Sketch SketchAt(int n) => Refs.ElementAtOrDefault(n)?.Node is Sketch { Excluded: false, Error: "" } s
        ? s : throw new InvalidOperationException("Эскиз опоры удалён, исключён из расчёта или с ошибкой.");

    /// <summary>Положительный размер по подписи.</summary>
    protected double Positive(string note) => Value(note) is var v && v > 0
        ? v : throw new InvalidOperationException(FormattableString.Invariant($"«{note}» должен быть больше нуля, задано {v}."));

    /// <summary>Призма контура плоскости frame вдоль её нормали (sign +1) или против (−1), от from на height.</summary>
    protected static Prism Extruded(Frame frame, Contour contour, int sign, double from, double height, bool cut) => sign > 0
        ? new(frame with { Origin = frame.Point(0, 0, from) }, contour, height, cut)
        : new(new Frame(frame.Point(0, 0, -from), frame.X, -frame.Y, -frame.Z), contour.Mapped(v => v with { Y = -v.Y }, true), height, cut);

    /// <summary>Отрезок проекций габарита на направление d от точки o.</summary>
    protected static (double Lo, double Hi) Extent(Box3 box, Vec3 o, Vec3 d)
    {
        double lo = double.MaxValue, hi = double.MinValue;
        for (int k = 0; k < 8; k++)
        {
            Vec3 c = new((k & 1) == 0 ? box.Min.X : box.Max.X, (k & 2) == 0 ? box.Min.Y : box.Max.Y, (k & 4) == 0 ? box.Min.Z : box.Max.Z);
            double t = (c - o).Dot(d);
            (lo, hi) = (Math.Min(lo, t), Math.Max(hi, t));
        }
        return (lo, hi);
    }

    /// <summary>Общий габарит тел.</summary>
    protected static Box3 BoxOf(Model3D model) => model.Bodies.Aggregate(Box3.Empty, (b, x) => b.Union(x.Box()));

    /// <summary>Правая система с началом o и осью Z по z.</summary>
    protected static Frame Along(Vec3 o, Vec3 z)
    {
        z = z.Unit();
        Vec3 x = Math.Abs(z.X) < 0.9 ? Vec3.Axis(0) : Vec3.Axis(1);
        x = (x - z * z.Dot(x)).Unit();
        return new(o, x, z.Cross(x), z);
    }

    /// <summary>Точка в материале тела: внутри добавленного куска и вне вырезов.</summary>
    protected static bool Inside(Body body, Vec3 p) =>
        body.Pieces.Any(x => !x.Cut && x.Depth(p) > 1e-7) && !body.Pieces.Any(x => x.Cut && x.Depth(p) > 1e-7);

    /// <summary>Нормаль базовой плоскости или орт базовой оси опоры.</summary>
    protected static Vec3 DatumDir(ksObj3dTypeEnum? datum) => datum switch
    {
        o3d_axisOX or o3d_axisOY or o3d_axisOZ => Vec3.Axis(datum - o3d_axisOX ?? 0),
        { } plane when SketchKinds.Frame(plane) is { } f => f.Z,
        _ => throw new InvalidOperationException("Нет базовой плоскости или оси."),
    };

    /// <summary>Отрезки и дуги эскиза, кроме осевых, в его координатах.</summary>
    protected static List<Segment> Curves(Sketch sketch) => [.. sketch.Objects.Select(o => o switch
    {
        SketchLine { Style: not 3 } l => Segment.Line(l.X1, l.Y1, l.X2, l.Y2),
        SketchArc a => Segment.Arc(a.Xc, a.Yc, a.Radius, a.Angle1 * Math.PI / 180, a.Sweep * Math.PI / 180),
        _ => null,
    }).OfType<Segment>()];

    /// <summary>Грань вида kind, на которой лежит точка (из совпавших — с ближайшим центром).</summary>
    protected static (Body Body, Face Face)? FaceAt(Model3D model, Vec3 p, FaceKind kind) => model.Faces
        .Where(f => f.Face.Kind == kind && Off(f.Face, p) < 1e-4)
        .OrderBy(f => (f.Face.Centre - p).Length()).Cast<(Body, Face)?>().FirstOrDefault();

    /// <summary>Расстояние от точки до поверхности плоской или цилиндрической грани.</summary>
    private static double Off(Face f, Vec3 p)
    {
        Vec3 n = f.Direction.Unit(), r = p - (f.Kind == FaceKind.Plane ? f.Point : f.Origin);
        return f.Kind == FaceKind.Plane ? Math.Abs(n.Dot(r)) : Math.Abs((r - n * n.Dot(r)).Length() - f.Radius);
    }

    /// <summary>Точка для текста ошибки.</summary>
    protected static string At(Vec3 p) => FormattableString.Invariant($"({p.X:0.###}, {p.Y:0.###}, {p.Z:0.###})");

    protected static bool Touch(Box3 a, Box3 b) => !a.IsEmpty && !b.IsEmpty
        && a.Min.X <= b.Max.X + Tol && b.Min.X <= a.Max.X + Tol && a.Min.Y <= b.Max.Y + Tol && b.Min.Y <= a.Max.Y + Tol
        && a.Min.Z <= b.Max.Z + Tol && b.Min.Z <= a.Max.Z + Tol;
}
