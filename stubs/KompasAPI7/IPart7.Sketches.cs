// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IPart7
{
    /// <summary>Базовый объект детали: плоскость o3d_planeXOY/XOZ/YOZ или ось o3d_axisOX/OY/OZ.</summary>
    object DefaultObject(ksObj3dTypeEnum type);
}
