// Stand-in КОМПАС: тело детали для осмотра.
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

    ISectionParam7? IBody7.Section(ksObj3dTypeEnum plane, double offset) => Section(plane switch
    {
        ksObj3dTypeEnum.o3d_planeXOY => Frame.World with { Origin = new(0, 0, offset) },
        ksObj3dTypeEnum.o3d_planeXOZ => new(new(0, offset, 0), Vec3.Axis(0), Vec3.Axis(2), -Vec3.Axis(1)),
        _ => new(new(offset, 0, 0), Vec3.Axis(1), Vec3.Axis(2), Vec3.Axis(0)),
    }) is { } s ? new SectionParam(s.Area, BodyFace.Xyz(s.Centre), [.. BodyFace.Xyz(s.Box.Min), .. BodyFace.Xyz(s.Box.Max)], s.InertiaU, s.InertiaV) : null;
}

internal sealed record BodyVertex(Vec3 At) : IVertex7
{
    public double[] Point => BodyFace.Xyz(At);
}

internal sealed record ColorParam(int Color, double Transparency) : IColorParam7;

internal sealed record SectionParam(double Area, double[] Centre, double[] Gabarit, double Ju, double Jv) : ISectionParam7;
