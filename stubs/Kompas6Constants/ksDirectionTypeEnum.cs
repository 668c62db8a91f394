// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Направление операции: прямое, обратное, в обе стороны, симметрично плоскости.</summary>
public enum ksDirectionTypeEnum
{
    dtNormal = 0,
    dtReverse = 1,
    dtBoth = 2,
    dtMiddlePlane = 3,
}
