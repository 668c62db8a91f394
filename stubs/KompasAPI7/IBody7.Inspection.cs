// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IBody7
{
    string Name { get; }

    IFace7[] Faces { get; }

    IEdge7[] Edges { get; }

    IVertex7[] Vertices { get; }

    IColorParam7 ColorParam { get; }

    /// <summary>Сечение базовой плоскостью, сдвинутой по её нормали на offset, мм; null — плоскость тело не пересекает.</summary>
    ISectionParam7? Section(ksObj3dTypeEnum plane, double offset);
}
