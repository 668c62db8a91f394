// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Сопряжение; Part — компонент стороны (null — сборка); Valid — обе стороны есть.</summary>
public partial interface IMateConstraint3D
{
    ksMateConstraintTypeEnum ConstraintType { get; }
    IPart7? Part1 { get; }
    object BaseObject1 { get; }
    IPart7? Part2 { get; }
    object BaseObject2 { get; }
    bool Valid { get; }
    bool Delete();
}
