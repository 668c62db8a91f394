// Stand-in КОМПАС: измерение в модели.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Document3D
{
    public IMeasureResult7 Measure(object first, object second)
    {
        Proximity a = Of(first), b = Of(second);
        var (d, p, q) = a.Nearest(b);
        return new Measurement(d, a.Angle(b) ?? double.NaN, BodyFace.Xyz(p), BodyFace.Xyz(q));
    }

    private static Proximity Of(object o) => o switch
    {
        BodyFace f => new Proximity
        {
            Normal = f.Face.Kind == FaceKind.Plane ? f.Face.Direction : null,
            Line = f.Face.Kind is FaceKind.Cylinder or FaceKind.Cone ? f.Face.Direction : null,
        }.Mesh(f.Body.Triangles().Where(t => t.Face == f.Index)),
        BodyEdge e => new Proximity { Line = e.Edge.Kind == EdgeKind.Line ? e.Edge.End - e.Edge.Start : null }.Polyline(e.Edge.Points()),
        BodyVertex v => Proximity.Point(v.At),
        Body body => new Proximity().Mesh(body.Triangles()),
        double[] { Length: 3 } p => Proximity.Point(new(p[0], p[1], p[2])),
        ksObj3dTypeEnum t when SketchKinds.PlaneFrame(t) is { } plane => Proximity.Plane(plane),
        ksObj3dTypeEnum t => Proximity.Axis(default, Vec3.Axis(t - ksObj3dTypeEnum.o3d_axisOX)),
        _ => throw new ArgumentException($"Этот объект не измеряется: {o}."),
    };
}

internal sealed record Measurement(double Distance, double Angle, double[] Point1, double[] Point2) : IMeasureResult7;
