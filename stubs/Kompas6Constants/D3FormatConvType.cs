// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Формат обмена 3D-моделями.</summary>
public enum D3FormatConvType
{
    format_STEP, format_IGES, format_SAT, format_XT, format_STL, format_C3D, format_JT, format_OBJ, format_NX, format_Creo,
    format_SW, format_Inventor, format_CATIA, format_SolidEdge, format_3DXML, format_STEP_AP203, format_STEP_AP214, format_STEP_AP242,
}
