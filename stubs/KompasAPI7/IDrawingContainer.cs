// Stand-in interop КОМПАС (KompasAPI7).
using Kompas6Constants;

namespace KompasAPI7;

// Мм, градусы, дуги против часовой; размер без second — к началу координат (secondPoint 0), оси X (1), оси Y (2).
public partial interface IDrawingContainer
{
    IDrawingObject[] Objects { get; }
    ILineSegment AddLineSegment(double x1, double y1, double x2, double y2, int style);
    ICircle AddCircle(double xc, double yc, double radius);
    IArc AddArc(double xc, double yc, double radius, double angle1, double angle2);
    IPoint AddPoint(double x, double y);
    IDrawingText AddText(double x, double y, string text, double height, string? fontName, double widthFactor, bool bold, bool italic, double angle);
    IDimension AddDimension(ksSketchDimensionEnum type, IDrawingObject first, int firstPoint, IDrawingObject? second, int secondPoint, string expression);
    void Fix(IDrawingObject obj);
    IDrawingObject? InsertFragment(string path, double x, double y, double angle, double scale, bool mirror, ksInsertFragmentModeEnum mode, string? name);
}
