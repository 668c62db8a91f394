// Stand-in КОМПАС (не КОМПАС): тело детали для осмотра через KompasAPI7.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Body : IBody7
{
    double IBody7.Volume => Volume();

    IFace7[] IBody7.Faces => [.. Faces().Select((_, i) => new BodyFace(this, i))];

    IEdge7[] IBody7.Edges => [.. Edges().Select((_, i) => new BodyEdge(this, i))];

    IVertex7[] IBody7.Vertices => [.. Vertices().Select(p => new BodyVertex(p))];

    IColorParam7 IBody7.ColorParam => new ColorParam(Color, Transparency);

    ISectionParam7? IBody7.Section(ksObj3dTypeEnum plane, double offset)
    {
        Frame frame = plane switch
        {
            ksObj3dTypeEnum.o3d_planeXOY => Frame.World with { Origin = new(0, 0, offset) },
            ksObj3dTypeEnum.o3d_planeXOZ => new(new(0, offset, 0), Vec3.Axis(0), Vec3.Axis(2), -Vec3.Axis(1)),
            ksObj3dTypeEnum.o3d_planeYOZ => new(new(offset, 0, 0), Vec3.Axis(1), Vec3.Axis(2), Vec3.Axis(0)),
            _ => throw new ArgumentException($"Сечение только базовой плоскостью, не {plane}."),
        };
        return Section(frame) is { } s
            ? new SectionParam(s.Area, [s.Centre.X, s.Centre.Y, s.Centre.Z], [s.Box.Min.X, s.Box.Min.Y, s.Box.Min.Z, s.Box.Max.X, s.Box.Max.Y, s.Box.Max.Z], s.InertiaU, s.InertiaV)
            : null;
    }
}
