// Stand-in КОМПАС: условная резьба, не сам КОМПАС.
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>
/// Условная резьба на цилиндрической грани (по номеру или точке): геометрию не меняет. Наружная — на грани добавленного
/// куска (вал), внутренняя — на грани выреза (отверстие); ось — от начала грани на «Длина».
/// </summary>
public sealed partial class FeatureThread : FeatureOperation, IThread
{
    public bool Outer => Target() is { } t && !t.Body.Pieces[t.Face.Piece].Cut;

    public double FaceDiameter => Target() is { } t ? 2 * t.Face.Radius : 0;

    public double FaceLength => Target() is { } t ? t.Face.Area / (2 * Math.PI * t.Face.Radius) : 0;

    public double[] Axis { get; private set; } = [];

    protected override void Make(Model3D model)
    {
        if (Target() is not { } t)
            throw new InvalidOperationException("Грань резьбы не найдена или не цилиндрическая.");
        double d = Positive("Номинальный диаметр"), pitch = Positive("Шаг"), length = Positive("Длина");
        if (pitch >= d || length > FaceLength + Tol)
            throw new InvalidOperationException(FormattableString.Invariant($"Шаг {pitch} должен быть меньше номинала {d}, длина {length} — не больше длины грани {FaceLength}."));
        Vec3 n = t.Face.Direction.Unit();
        Vec3 start = t.Face.Origin + n * ((t.Face.Centre - t.Face.Origin).Dot(n) - FaceLength / 2), end = start + n * length;
        Axis = [start.X, start.Y, start.Z, end.X, end.Y, end.Z];
    }

    private (Body Body, Face Face)? Target()
    {
        FeatureRef? at = Refs.FirstOrDefault();
        var faces = Model?.Faces ?? [];
        return at?.Index is { } i
            ? i >= 0 && i < faces.Count && faces[i].Face.Kind == FaceKind.Cylinder ? faces[i] : null
            : at?.Point is { } p ? FaceAt(Model!, new Vec3(p[0], p[1], p[2]), FaceKind.Cylinder) : null;
    }
}
