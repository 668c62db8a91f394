// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Как закрывать документ.</summary>
public enum DocumentCloseOptions
{
    kdDoNotSaveChanges = 0,
    kdSaveChanges = 1,
}
