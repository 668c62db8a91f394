// Stand-in КОМПАС: вспомогательная плоскость — смещённая, под углом (по правой руке), через три точки.
using System.Text.Json.Serialization;
using Kompas6Constants;
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.StandIn;

public sealed partial class SketchAuxPlane : Feature
{
    public ksObj3dTypeEnum Kind { get; set; }

    [JsonIgnore]
    public Frame Frame { get; private set; } = Frame.World;

    public override void Build(Model3D model)
    {
        string error = "Нужны три точки не на одной прямой.";
        object[] at = BaseObjects;
        Vec3[] p = [.. at.OfType<double[]>().Select(q => new Vec3(q[0], q[1], q[2]))];
        Frame? f = Kind == o3d_plane3Points
            ? p.Length == 3 && (p[1] - p[0]).Cross(p[2] - p[0]) is var n && n.Length() > 1e-9 ? Frame.Of(p[0], p[1] - p[0], n.Cross(p[1] - p[0])) : null
            : SketchKinds.PlaneOf(at.FirstOrDefault(), model, out error);
        if (f is not null && Kind == o3d_planeOffset)
            f = f with { Origin = f.Origin + f.Z * (Value("Смещение") * (Direction == ksDirectionTypeEnum.dtReverse ? -1 : 1)) };
        if (f is not null && Kind == o3d_planeAngle)
            f = SketchKinds.AxisOf(at.ElementAtOrDefault(1), model, out error) is { } a ? f.In(Frame.Rotation(a.A, a.B - a.A, Value("Угол") * Math.PI / 180)) : null;
        (Frame, Error) = (f ?? Frame, f is null ? error : "");
    }
}
