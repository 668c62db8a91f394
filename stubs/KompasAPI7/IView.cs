// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Вид чертежа; координаты объектов — в его СК (мм модели), на лист — через X, Y и Scale.</summary>
public partial interface IView
{
    int Number { get; }
    string Name { get; }
    double X { get; set; }
    double Y { get; set; }
    double Scale { get; }
    bool HiddenLinesVisible { get; }

    /// <summary>Файл модели; "" — вид не ассоциативный.</summary>
    string SourceFileName { get; }

    IDrawingContainer DrawingContainer { get; }

    double[] ProjectPoint(double x, double y, double z);

    ISymbol2D AddSymbol(ksSymbol2DTypeEnum type, double[] points, string text, int style, double angle, IDrawingObject? baseObject);

    /// <summary>Линия разреза (ломаная в СК вида) и его вид в (x, y) листа; null — линия не пересекает модель.</summary>
    IView? AddSectionView(double[] points, string label, bool section, bool rightArrows, double x, double y, double scale);

    void Delete();
}
