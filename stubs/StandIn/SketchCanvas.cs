// Stand-in КОМПАС: двумерное содержимое (эскиз на редактировании, фрагмент) в памяти, не сам КОМПАС.
using System.Globalization;
using System.Runtime.InteropServices;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Содержимое поверх списка объектов; у эскиза размеры становятся параметрами его узла.</summary>
internal sealed class SketchCanvas(List<SketchObject> objects, Sketch? sketch) : IDrawingContainer
{
    public IDrawingObject[] Objects => [.. objects.Select(o => { o.Owner = this; return o; })];

    public ILineSegment AddLineSegment(double x1, double y1, double x2, double y2, int style) =>
        Put(new SketchLine { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Style = style });

    public ICircle AddCircle(double xc, double yc, double radius) =>
        radius > 0 ? Put(new SketchCircle { Xc = xc, Yc = yc, Radius = radius }) : throw new COMException("Радиус окружности должен быть больше нуля.");

    public IArc AddArc(double xc, double yc, double radius, double angle1, double angle2) =>
        radius > 0 ? Put(new SketchArc { Xc = xc, Yc = yc, Radius = radius, Angle1 = angle1, Angle2 = angle2 }) : throw new COMException("Радиус дуги должен быть больше нуля.");

    public IPoint AddPoint(double x, double y) => Put(new SketchPoint { X = x, Y = y });

    public IDrawingText AddText(double x, double y, string text, double height, string? fontName, double widthFactor, bool bold, bool italic, double angle) =>
        Put(new SketchText { X = x, Y = y, Str = text, Height = height, FontName = fontName, WidthFactor = widthFactor, Bold = bold, Italic = italic, Angle = angle });

    public IDimension AddDimension(ksSketchDimensionEnum type, IDrawingObject first, int firstPoint, IDrawingObject? second, int secondPoint, string expression)
    {
        var dim = new SketchDimension { Kind = type, First = (SketchObject)first, FirstPoint = firstPoint, Second = (SketchObject?)second, SecondPoint = secondPoint };
        try
        {
            if (sketch?.Model is { } model)
            {
                dim.Parameter = new Variable
                {
                    Name = $"v{++model.LastParameter}", Model = model, Expression = expression.Trim(),
                    ParameterNote = $"Размер {objects.Count(o => o is SketchDimension) + 1}", Value = model.Evaluate(expression),
                };
                sketch.Parameters.Add(dim.Parameter);
            }
            else dim.Held = double.Parse(expression, CultureInfo.InvariantCulture);
        }
        catch (FormatException ex)
        {
            throw new COMException(ex.Message);
        }
        return Put(dim);
    }

    public void Fix(IDrawingObject obj) => ((SketchObject)obj).Fixed = true;

    public IDrawingObject? InsertFragment(string path, double x, double y, double angle, double scale, bool mirror, ksInsertFragmentModeEnum mode, string? name)
    {
        if (Document.Read(path) is not Document2D { DocumentType: DocumentTypeEnum.ksDocumentFragment } fragment)
            throw new COMException($"«{path}» — не фрагмент КОМПАС.");
        var at = new FragmentPlacement(x, y, angle, scale, mirror);
        if (mode == ksInsertFragmentModeEnum.ksFragmentExplode)
        {
            fragment.Objects.Select(o => o.Moved(at)).OfType<SketchObject>().ToList().ForEach(o => Put(o));
            return null;
        }
        return Put(new FragmentInsert { Path = Path.GetFullPath(path), Mode = mode, At = at, Content = fragment.Objects, Name = name ?? fragment.Name });
    }

    /// <summary>Убрать объект; размер уносит свой параметр из узла эскиза.</summary>
    public void Remove(SketchObject obj)
    {
        objects.Remove(obj);
        if (obj is SketchDimension { Parameter: { } p }) sketch?.Parameters.Remove(p);
    }

    private T Put<T>(T obj) where T : SketchObject
    {
        obj.Owner = this;
        objects.Add(obj);
        return obj;
    }
}
