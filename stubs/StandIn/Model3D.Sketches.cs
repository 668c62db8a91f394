// Stand-in КОМПАС: базовые объекты детали, не сам КОМПАС.
using Kompas6Constants;

namespace Kompas.StandIn;

public sealed partial class Model3D
{
    /// <summary>Базовые плоскости и оси — сами их типы: опоры понимают их по <see cref="SketchKinds.Frame"/>.</summary>
    public object DefaultObject(ksObj3dTypeEnum type) => type;
}
