// Stand-in interop КОМПАС (KompasAPI7).
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IEdge7
{
    ksCurveTypeEnum CurveType { get; }
    double Length { get; }
    double[] Start { get; }
    double[] End { get; }
    double[]? Centre { get; }
    double Radius { get; }
    IFace7[] AdjacentFaces { get; }
    double FacesAngle { get; }
}
