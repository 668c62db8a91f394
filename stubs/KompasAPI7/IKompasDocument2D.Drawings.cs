// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

public partial interface IKompasDocument2D
{
    /// <summary>Виды; 0 — системный.</summary>
    IView[] Views { get; }

    /// <summary>Ассоциативный вид модели: оси X и Y вида в СК модели (6 чисел), место на листе, масштаб.</summary>
    IView AddView(string fileName, double[] axes, double x, double y, double scale, bool hiddenLines);

    ILayoutSheet[] LayoutSheets { get; }
    ILayoutSheet AddLayoutSheet();

    /// <summary>Технические требования, пункт на строку.</summary>
    string TechnicalDemand { get; set; }

    /// <summary>Знак неуказанной шероховатости.</summary>
    ISymbol2D SpecRough { get; }

    bool SaveAsToRasterFormat(string path, int resolution, bool greyScale);
}
