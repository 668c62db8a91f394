// Stand-in КОМПАС: базовые объекты детали.
using Kompas6Constants;

namespace Kompas.StandIn;

public sealed partial class Model3D
{
    public object DefaultObject(ksObj3dTypeEnum type) => type;
}
