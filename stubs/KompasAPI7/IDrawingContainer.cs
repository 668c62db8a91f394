// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Двумерное содержимое: эскиз на редактировании, фрагмент, активный вид чертежа. Углы — градусы, мм.</summary>
public partial interface IDrawingContainer
{
    /// <summary>Объекты по порядку создания.</summary>
    IDrawingObject[] Objects { get; }

    /// <summary>Отрезок; style: 1 — основная линия, 3 — осевая.</summary>
    ILineSegment AddLineSegment(double x1, double y1, double x2, double y2, int style);

    ICircle AddCircle(double xc, double yc, double radius);

    /// <summary>Дуга против часовой стрелки от angle1 до angle2.</summary>
    IArc AddArc(double xc, double yc, double radius, double angle1, double angle2);

    IPoint AddPoint(double x, double y);

    /// <summary>Надпись от левого края базовой линии; height — высота прописной.</summary>
    IDrawingText AddText(double x, double y, string text, double height, string? fontName, double widthFactor, bool bold, bool italic, double angle);

    /// <summary>
    /// Управляющий размер: от точки firstPoint объекта first до точки secondPoint объекта second; second null —
    /// до начала координат (secondPoint 0), оси X (1) или оси Y (2). expression — значение: число или выражение.
    /// </summary>
    IDimension AddDimension(ksSketchDimensionEnum type, IDrawingObject first, int firstPoint, IDrawingObject? second, int secondPoint, string expression);

    /// <summary>Зафиксировать объект: решатель его не двигает.</summary>
    void Fix(IDrawingObject obj);

    /// <summary>Вставить фрагмент из файла (не фрагмент — COMException); explode — россыпь его объектов, ответ null.</summary>
    IDrawingObject? InsertFragment(string path, double x, double y, double angle, double scale, bool mirror, ksInsertFragmentModeEnum mode, string? name);
}
