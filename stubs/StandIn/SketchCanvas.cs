// Stand-in КОМПАС: двумерное содержимое; размеры эскиза — параметры его узла.
using System.Runtime.InteropServices;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

internal sealed class SketchCanvas(List<SketchObject> objects, Sketch? sketch) : IDrawingContainer
{
    public IDrawingObject[] Objects => [.. objects.Select(o => { o.Owner = this; return o; })];

    public ILineSegment AddLineSegment(double x1, double y1, double x2, double y2, int style) =>
        Put(new SketchLine { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Style = style });

    public ICircle AddCircle(double xc, double yc, double radius) => Put(new SketchCircle { Xc = xc, Yc = yc, Radius = Positive(radius) });

    public IArc AddArc(double xc, double yc, double radius, double angle1, double angle2) =>
        Put(new SketchArc { Xc = xc, Yc = yc, Radius = Positive(radius), Angle1 = angle1, Angle2 = angle2 });

    public IPoint AddPoint(double x, double y) => Put(new SketchPoint { X = x, Y = y });

    /// <summary>
    /// The font name is ignored in this stub, so every text gets the same fixed character cell;
    /// КОМПАС sets the text in the named font.
    /// </summary>
    public IDrawingText AddText(double x, double y, string text, double height, string? fontName, double widthFactor, bool bold, bool italic, double angle) =>
        Put(new SketchText { X = x, Y = y, Str = text, Height = height, WidthFactor = widthFactor, Bold = bold, Italic = italic, Angle = angle });

    /// <summary>
    /// The dimension type and the objects and points it is set on are dropped in this stub, so the
    /// dimension keeps only its value; in КОМПАС a dimension stays attached to those objects.
    /// </summary>
    public IDimension AddDimension(ksSketchDimensionEnum type, IDrawingObject first, int firstPoint, IDrawingObject? second, int secondPoint, string expression)
    {
        Model3D model = sketch?.Model ?? throw new COMException("Управляющие размеры — только в эскизе детали.");
        Variable v = new() { Name = $"v{model.LastParameter + 1}", Model = model, ParameterNote = $"Размер {objects.Count(o => o is SketchDimension) + 1}" };
        try { (v.Expression, v.Value) = (expression.Trim(), model.Evaluate(expression)); }
        catch (FormatException ex) { throw new COMException(ex.Message); }
        model.LastParameter++;
        sketch.Parameters.Add(v);
        return Put(new SketchDimension { Parameter = v });
    }

    /// <summary>
    /// This stub does nothing here, while КОМПАС fixes the object in place in the sketch.
    /// </summary>
    public void Fix(IDrawingObject obj) { }

    public IDrawingObject? InsertFragment(string path, double x, double y, double angle, double scale, bool mirror, ksInsertFragmentModeEnum mode, string? name)
    {
        if (Document.Read(path) is not Document2D { DocumentType: DocumentTypeEnum.ksDocumentFragment } fragment)
            throw new COMException($"«{path}» — не фрагмент КОМПАС.");
        var at = new FragmentPlacement(x, y, angle, scale, mirror);
        if (mode != ksInsertFragmentModeEnum.ksFragmentExplode) return Put(new FragmentInsert { At = at, Content = fragment.Objects });
        fragment.Objects.Select(o => o.Moved(at)).OfType<SketchObject>().ToList().ForEach(o => Put(o));
        return null;
    }

    public void Remove(SketchObject obj)
    {
        objects.Remove(obj);
        if (obj is SketchDimension d) sketch?.Parameters.Remove(d.Parameter);
    }

    private T Put<T>(T obj) where T : SketchObject
    {
        obj.Owner = this;
        objects.Add(obj);
        return obj;
    }

    private static double Positive(double r) => r > 0 ? r : throw new COMException("Радиус должен быть больше нуля.");
}
