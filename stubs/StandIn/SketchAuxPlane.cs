// Stand-in КОМПАС: вспомогательная плоскость детали в памяти, не сам КОМПАС.
using System.Text.Json.Serialization;
using Kompas6Constants;

namespace Kompas.StandIn;

/// <summary>
/// Вспомогательная плоскость: смещённая (параметр «Смещение», сторона — Direction), под углом (параметр «Угол», градусы,
/// вокруг оси по правилу правой руки) или через три точки.
/// </summary>
public sealed partial class SketchAuxPlane : Feature
{
    public ksObj3dTypeEnum Kind { get; set; }

    [JsonIgnore]
    public Frame Frame { get; private set; } = Frame.World;

    public override void Build(Model3D model)
    {
        string error = "";
        var at = BaseObjects;
        Frame? frame = Kind switch
        {
            ksObj3dTypeEnum.o3d_planeOffset => SketchKinds.PlaneOf(at.FirstOrDefault(), model, out error) is { } f
                ? f with { Origin = f.Origin + f.Z * (Value("Смещение") * (Direction == ksDirectionTypeEnum.dtReverse ? -1 : 1)) } : null,
            ksObj3dTypeEnum.o3d_planeAngle => SketchKinds.PlaneOf(at.FirstOrDefault(), model, out error) is { } f
                && SketchKinds.AxisOf(at.ElementAtOrDefault(1), model, out error) is { } axis
                ? f.In(Frame.Rotation(axis.A, axis.B - axis.A, Value("Угол") * Math.PI / 180)) : null,
            _ => Through([.. at.Select(SketchKinds.Point)]),
        };
        if (frame is null && error.Length == 0) error = "Плоскость не определена: нужны три точки не на одной прямой.";
        (Frame, Error) = (frame ?? Frame, error);
    }

    private static Frame? Through(Vec3?[] p)
    {
        if (p.Length != 3 || p.Any(v => v is null)) return null;
        Vec3 a = p[0]!.Value, x = p[1]!.Value - a, n = x.Cross(p[2]!.Value - a);
        return n.Length() < 1e-9 ? null : Frame.Of(a, x, n.Cross(x));
    }
}
