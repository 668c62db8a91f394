// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Результат операции: объединение, вычитание, пересечение с телом или новое тело.</summary>
public enum ksBooleanTypeEnum
{
    bo_Union = 0,
    bo_Subtraction = 1,
    bo_Intersection = 2,
    bo_NewBody = 3,
}
