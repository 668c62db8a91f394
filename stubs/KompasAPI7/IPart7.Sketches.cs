// Stand-in interop КОМПАС (KompasAPI7).
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IPart7
{
    object DefaultObject(ksObj3dTypeEnum type);
}
