// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Тип объекта двумерного содержимого.</summary>
public enum DrawingObjectTypeEnum
{
    ksDrLineSeg = 1,
    ksDrCircle = 2,
    ksDrArc = 3,
    ksDrPoint = 4,
    ksDrText = 5,
    ksDrDimension = 6,
    ksDrInsertFragment = 7,
}
