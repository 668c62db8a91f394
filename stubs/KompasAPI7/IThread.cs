// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IThread : IFeature7
{
    bool Outer { get; }
    double FaceDiameter { get; }
    double FaceLength { get; }
    double[] Axis { get; }
}
