// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Как задан конец операции: на глубину, насквозь, до поверхности.</summary>
public enum ksEndTypeEnum
{
    etBlind = 0,
    etThroughAll = 1,
    etUpToSurfaceTo = 4,
}
