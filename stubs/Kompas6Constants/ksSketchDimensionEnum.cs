// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Вид управляющего размера эскиза.</summary>
public enum ksSketchDimensionEnum
{
    ksDimLength,
    ksDimHorizontal,
    ksDimVertical,
    ksDimDistance,
    ksDimRadius,
    ksDimDiameter,
    ksDimAngle,
}
