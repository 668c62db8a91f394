// Stand-in interop КОМПАС (KompasAPI7).
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IFace7
{
    ksSurfaceTypeEnum SurfaceType { get; }
    double Area { get; }
    double[] Centre { get; }
    double[] PointOnFace { get; }
    double[]? Normal { get; }
    double[]? Axis { get; }
    double Radius { get; }
    IEdge7[] Edges { get; }
}
