// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Как вставляется фрагмент.</summary>
public enum ksInsertFragmentModeEnum
{
    /// <summary>Ссылкой на файл.</summary>
    ksFragmentReference,
    /// <summary>Копией в документе.</summary>
    ksFragmentCopy,
    /// <summary>Локальным фрагментом документа.</summary>
    ksFragmentLocal,
    /// <summary>Россыпью объектов.</summary>
    ksFragmentExplode,
}
