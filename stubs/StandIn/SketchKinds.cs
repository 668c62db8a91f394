// Stand-in КОМПАС: эскизы и вспомогательные плоскости — создание и опоры, не сам КОМПАС.
using Kompas6Constants;

namespace Kompas.StandIn;

/// <summary>Новые эскизы и плоскости для NewFeature; системы координат базовых плоскостей и опор.</summary>
public static class SketchKinds
{
    /// <summary>Эскиз или вспомогательная плоскость вне дерева; null — тип не их.</summary>
    public static Feature? New(ksObj3dTypeEnum type) => type switch
    {
        ksObj3dTypeEnum.o3d_sketch => new Sketch(),
        ksObj3dTypeEnum.o3d_planeOffset => new SketchAuxPlane { Kind = type, Name = "Смещённая плоскость" }.Param("Смещение", "0"),
        ksObj3dTypeEnum.o3d_planeAngle => new SketchAuxPlane { Kind = type, Name = "Плоскость под углом" }.Param("Угол", "0"),
        ksObj3dTypeEnum.o3d_plane3Points => new SketchAuxPlane { Kind = type, Name = "Плоскость через три точки" },
        _ => null,
    };

    /// <summary>Базовая плоскость как в КОМПАС: XOY — X, Y, нормаль +Z; XOZ — X, −Z, нормаль +Y; YOZ — Z, Y, нормаль −X.</summary>
    public static Frame? Frame(ksObj3dTypeEnum plane) => plane switch
    {
        ksObj3dTypeEnum.o3d_planeXOY => StandIn.Frame.World,
        ksObj3dTypeEnum.o3d_planeXOZ => StandIn.Frame.Of(default, Vec3.Axis(0), -Vec3.Axis(2)),
        ksObj3dTypeEnum.o3d_planeYOZ => StandIn.Frame.Of(default, Vec3.Axis(2), Vec3.Axis(1)),
        _ => null,
    };

    /// <summary>Плоскость опоры: базовая, вспомогательная, плоская грань по номеру или по точке на ней.</summary>
    internal static Frame? PlaneOf(object? at, Model3D model, out string error)
    {
        error = "";
        Face? face = at switch
        {
            int i when i >= 0 && i < model.Faces.Count => model.Faces[i].Face,
            double[] { Length: 3 } p => model.Faces.Select(f => f.Face).Where(f => f.Kind == FaceKind.Plane)
                .MinBy(f => Math.Abs(f.Direction.Dot(new Vec3(p[0], p[1], p[2]) - f.Point)) * 1e6 + (f.Centre - new Vec3(p[0], p[1], p[2])).Length())
                is { } f && Math.Abs(f.Direction.Dot(new Vec3(p[0], p[1], p[2]) - f.Point)) < 1e-6 ? f : null,
            _ => null,
        };
        Frame? frame = at switch
        {
            ksObj3dTypeEnum plane => Frame(plane),
            SketchAuxPlane aux => aux.Frame,
            _ when face is { Kind: FaceKind.Plane } => OnFace(face.Point, face.Direction.Unit()),
            _ => null,
        };
        if (frame is null)
            error = at is int or double[] ? "Плоская грань не найдена — индексы и точки на гранях даёт list_faces." : "Основание эскиза — не плоскость.";
        return frame;
    }

    /// <summary>Ось опоры: базовая ось или прямое ребро по номеру — две точки на ней.</summary>
    internal static (Vec3 A, Vec3 B)? AxisOf(object? at, Model3D model, out string error)
    {
        error = "";
        (Vec3, Vec3)? axis = at switch
        {
            ksObj3dTypeEnum.o3d_axisOX => (default, Vec3.Axis(0)),
            ksObj3dTypeEnum.o3d_axisOY => (default, Vec3.Axis(1)),
            ksObj3dTypeEnum.o3d_axisOZ => (default, Vec3.Axis(2)),
            int i when i >= 0 && i < model.Edges.Count && model.Edges[i].Edge is { Kind: EdgeKind.Line } e => (e.Start, e.End),
            _ => null,
        };
        if (axis is null) error = "Ось поворота не найдена: нужна ось X, Y, Z или прямое ребро.";
        return axis;
    }

    internal static Vec3? Point(object? at) => at is double[] { Length: 3 } p ? new Vec3(p[0], p[1], p[2]) : null;

    /// <summary>
    /// Система на грани: начало — проекция начала координат, X — проекция мировой X (у грани поперёк X — мировой Z),
    /// нормаль — внешняя нормаль грани.
    /// </summary>
    private static Frame OnFace(Vec3 point, Vec3 n)
    {
        Vec3 x = Math.Abs(n.X) > 0.9 ? Vec3.Axis(2) : Vec3.Axis(0);
        x -= n * n.Dot(x);
        return StandIn.Frame.Of(n * n.Dot(point), x, n.Cross(x));
    }
}
