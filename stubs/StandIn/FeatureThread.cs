// Stand-in КОМПАС: резьба.
using System.Text.Json.Serialization;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class FeatureThread : FeatureOperation, IThread
{
    public bool Outer => Target() is { } t && !t.Body.Pieces[t.Face.Piece].Cut;
    public double FaceDiameter => Target() is { } t ? 2 * t.Face.Radius : 0;
    public double FaceLength => Target() is { } t ? t.Face.Area / (2 * Math.PI * t.Face.Radius) : 0;

    [JsonIgnore]
    public double[] Axis { get; private set; } = [];

    protected override void Make(Model3D model)
    {
        if (Target() is not { } t) throw Fail($"Грань резьбы не найдена или не цилиндрическая.");
        double d = Positive("Номинальный диаметр"), pitch = Positive("Шаг"), length = Positive("Длина");
        if (pitch >= d || length > FaceLength + Tol)
            throw Fail($"Шаг {pitch} должен быть меньше номинала {d}, длина {length} — не больше длины грани {FaceLength}.");
        Vec3 n = t.Face.Direction.Unit(), start = t.Face.Origin + n * ((t.Face.Centre - t.Face.Origin).Dot(n) - FaceLength / 2), end = start + n * length;
        Axis = [start.X, start.Y, start.Z, end.X, end.Y, end.Z];
    }

    private (Body Body, Face Face)? Target()
    {
        var faces = Model?.Faces ?? [];
        return Refs.FirstOrDefault() switch
        {
            { Index: { } i } => i >= 0 && i < faces.Count && faces[i].Face.Kind == FaceKind.Cylinder ? faces[i] : null,
            { Point: { } p } => FaceAt(Model!, V(p), FaceKind.Cylinder),
            _ => null,
        };
    }
}
