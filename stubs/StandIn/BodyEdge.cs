// Stand-in КОМПАС: ребро тела по индексу.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed record BodyEdge(Body Body, int Index) : IEdge7
{
    public Edge Edge => Body.Edges()[Index];
    public ksCurveTypeEnum CurveType => (ksCurveTypeEnum)Edge.Kind;
    public double Length => Edge.Length;
    public double[] Start => BodyFace.Xyz(Edge.Start);
    public double[] End => BodyFace.Xyz(Edge.End);
    public double[]? Centre => Edge.Kind == EdgeKind.Line ? null : BodyFace.Xyz(Edge.Centre);
    public double Radius => Edge.Radius;
    public IFace7[] AdjacentFaces => [new BodyFace(Body, Edge.Face1), new BodyFace(Body, Edge.Face2)];
    public double FacesAngle => 180 - Edge.Turn * 180 / Math.PI;
}
