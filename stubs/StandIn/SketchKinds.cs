// Stand-in КОМПАС: новые эскизы и плоскости, их системы координат.
using Kompas6Constants;
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.StandIn;

public static class SketchKinds
{
    public static Feature? New(ksObj3dTypeEnum type) => type switch
    {
        o3d_sketch => new Sketch(),
        o3d_planeOffset => new SketchAuxPlane { Kind = type, Name = "Смещённая плоскость" }.Param("Смещение", "0"),
        o3d_planeAngle => new SketchAuxPlane { Kind = type, Name = "Плоскость под углом" }.Param("Угол", "0"),
        o3d_plane3Points => new SketchAuxPlane { Kind = type, Name = "Плоскость через три точки" },
        _ => null,
    };

    // Как в КОМПАС: XOY — X, Y, нормаль +Z; XOZ — X, −Z, нормаль +Y; YOZ — Z, Y, нормаль −X.
    public static Frame? PlaneFrame(ksObj3dTypeEnum plane) => plane switch
    {
        o3d_planeXOY => Frame.World,
        o3d_planeXOZ => Frame.Of(default, Vec3.Axis(0), -Vec3.Axis(2)),
        o3d_planeYOZ => Frame.Of(default, Vec3.Axis(2), Vec3.Axis(1)),
        _ => null,
    };

    internal static Frame? PlaneOf(object? at, Model3D model, out string error)
    {
        Face? face = at switch
        {
            int i when i >= 0 && i < model.Faces.Count => model.Faces[i].Face,
            double[] { Length: 3 } p when new Vec3(p[0], p[1], p[2]) is var v => model.Faces.Select(f => f.Face)
                .Where(f => f.Kind == FaceKind.Plane && Math.Abs(f.Direction.Unit().Dot(v - f.Point)) < 1e-4).MinBy(f => (f.Centre - v).Length()),
            _ => null,
        };
        Vec3 n = face?.Direction.Unit() ?? default, x = Math.Abs(n.X) > 0.9 ? Vec3.Axis(2) : Vec3.Axis(0), u = x - n * n.Dot(x);
        Frame? frame = at switch
        {
            ksObj3dTypeEnum plane => PlaneFrame(plane),
            SketchAuxPlane aux => aux.Frame,
            _ when face is { Kind: FaceKind.Plane } => Frame.Of(n * n.Dot(face.Point), u, n.Cross(u)),
            _ => null,
        };
        error = frame is not null ? "" : at is int or double[] ? "Плоская грань не найдена — грани даёт list_faces." : "Основание — не плоскость.";
        return frame;
    }

    internal static (Vec3 A, Vec3 B)? AxisOf(object? at, Model3D model, out string error)
    {
        (Vec3, Vec3)? axis = at switch
        {
            ksObj3dTypeEnum a and >= o3d_axisOX and <= o3d_axisOZ => (default, Vec3.Axis(a - o3d_axisOX)),
            int i when i >= 0 && i < model.Edges.Count && model.Edges[i].Edge is { Kind: EdgeKind.Line } e => (e.Start, e.End),
            _ => null,
        };
        error = axis is null ? "Ось поворота — ось X, Y, Z или прямое ребро." : "";
        return axis;
    }
}
