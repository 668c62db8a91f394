// Stand-in interop КОМПАС (KompasAPI7).
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IPart7
{
    IFeature7 NewFeature(ksObj3dTypeEnum type);
    IBody7[] ResultBodies { get; }
}
