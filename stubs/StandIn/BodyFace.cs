// Stand-in КОМПАС: грань тела по индексу.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed record BodyFace(Body Body, int Index) : IFace7
{
    public Face Face => Body.Faces()[Index];
    public ksSurfaceTypeEnum SurfaceType => (ksSurfaceTypeEnum)Face.Kind;
    public double Area => Face.Area;
    public double[] Centre => Xyz(Face.Centre);
    public double[] PointOnFace => Xyz(Face.Point);
    public double[]? Normal => Face.Kind == FaceKind.Plane ? Xyz(Face.Direction) : null;
    public double[]? Axis => Face.Kind == FaceKind.Plane ? null : [.. Xyz(Face.Origin), .. Xyz(Face.Direction.Unit())];
    public double Radius => Face.Radius;
    public IEdge7[] Edges => [.. Face.Edges.Select(e => new BodyEdge(Body, e))];

    // + 0 turns −0 into 0
    internal static double[] Xyz(Vec3 v) => [v.X + 0, v.Y + 0, v.Z + 0];
}
