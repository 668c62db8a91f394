/*
 * Shared helpers used inside KOMPAS session calls. They resolve the active drawing and a view by
 * number, name objects by kind, find the n-th object of a kind, compute a geometry bounding box
 * and describe how a view projects the model axes. Kind and Find use the same naming and container
 * order, so addresses printed in reports resolve back to the same object.
 */
using System.Globalization;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Общие шаги чертежа в потоке КОМПАС: документ, вид, адрес объекта, паспорт вида.</summary>
internal static class DrawingApi
{
    /// <summary>
    /// Only drawings pass, so fragments are refused even though they are 2D.
    /// </summary>
    public static IKompasDocument2D Drawing(IApplication app) =>
        app.ActiveDocument is IKompasDocument2D { DocumentType: DocumentTypeEnum.ksDocumentDrawing } d ? d
            : throw new InvalidOperationException("Активный документ — не чертёж: создайте чертёж (document_create) или откройте .cdw (document_open).");

    // negative: the main view — the first model view, else the sheet
    public static IView View(IKompasDocument2D doc, int number)
    {
        var views = doc.Views;
        // For the main view, views numbered 0 or below are skipped and the first model view wins,
        // falling back to views[0]; for example, views 0, 1, 2 with number -1 give view 1.
        return (number < 0 ? views.FirstOrDefault(v => v.Number > 0) ?? views[0] : views.FirstOrDefault(v => v.Number == number))
            ?? throw new ArgumentException($"На чертеже нет вида {number}; есть: {string.Join(", ", views.Select(v => v.Number))}.");
    }

    public static string Kind(IDrawingObject o) => o switch
    {
        ISymbol2D s => s.SymbolType.ToString() is var n ? char.ToLowerInvariant(n[2]) + n[3..] : "",
        ILineSegment { Style: 3 } => "axis",
        ILineSegment => "line",
        ICircle => "circle",
        IArc => "arc",
        IDrawingText => "text",
        IPoint => "point",
        IDimension => "sketchDimension",
        _ => "insertion",
    };

    public static IDrawingObject Find(IView view, string kind, int index)
    {
        // "dimension" is a report filter over several kinds, but Find needs a single exact kind.
        if (kind.Equals("dimension", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("kind=dimension — группа: укажите тип (linearDimension, angularDimension, diametralDimension, radialDimension).");
        // Filters with the same Kind naming and order as the report, so index 2 means the third
        // object of that kind.
        var all = view.DrawingContainer.Objects.Where(o => Kind(o).Equals(kind, StringComparison.OrdinalIgnoreCase)).ToList();
        return index >= 0 && index < all.Count ? all[index]
            : throw new ArgumentException($"На виде {view.Number} нет {kind}[{index}]: объектов {kind} {all.Count} — describe_drawing(sections=objects, kind={kind}).");
    }

    /// <summary>
    /// Grows a min/max box over lines other than style 3, circles and arcs, skipping objects
    /// without a gabarit; boxes (0,0,10,5) and (5,-2,20,3) give (0,-2,20,5), and null means none
    /// had one.
    /// </summary>
    public static (double X1, double Y1, double X2, double Y2)? Box(IEnumerable<IDrawingObject> objects)
    {
        (double X1, double Y1, double X2, double Y2)? box = null;
        // осевые (стиль 3) чертит пользователь — это не геометрия вида
        foreach (var o in objects.Where(o => o is ILineSegment { Style: not 3 } or ICircle or IArc))
            if (o.GetGabarit(out var x1, out var y1, out var x2, out var y2))
                box = box is { } b ? (Math.Min(b.X1, x1), Math.Min(b.Y1, y1), Math.Max(b.X2, x2), Math.Max(b.Y2, y2)) : (x1, y1, x2, y2);
        return box;
    }

    // the view's frame is measured by projecting the model's unit points
    public static DrawingViewInfo Info(IView v)
    {
        // Axes stay null for views with no source model file.
        string? axes = null;
        if (v.SourceFileName.Length > 0)
        {
            var o = v.ProjectPoint(0, 0, 0);
            string Dir(int k)
            {
                // Projects each model unit vector, subtracts the projected origin and keeps view
                // coordinate k; if unit X, Y and Z give 0, 1 and 0 for view X, Dir reads +Y.
                double[] c = [.. Enumerable.Range(0, 3).Select(j => v.ProjectPoint(j == 0 ? 1 : 0, j == 1 ? 1 : 0, j == 2 ? 1 : 0)[k] - o[k])];
                // A component of magnitude 1, within 1e-9, marks an axis-aligned direction;
                // otherwise the raw components are printed.
                int i = Array.FindIndex(c, d => Math.Abs(Math.Abs(d) - 1) < 1e-9);
                return i >= 0 ? (c[i] > 0 ? "+" : "-") + "XYZ"[i] : $"({string.Join("; ", c.Select(F))})";
            }
            axes = $"X вида = {Dir(0)} модели, Y вида = {Dir(1)} модели, начало модели в ({F(o[0])}, {F(o[1])})";
        }
        return new(v.Number, v.Name, v.X, v.Y, v.Scale, v.SourceFileName, axes, Box(v.DrawingContainer.Objects));
    }

    /// <summary>
    /// Uses invariant culture with up to three decimals, so 12.3456 prints as 12.346 and 5.0 as 5.
    /// </summary>
    public static string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// Scale 2 prints as 2:1, and 0.25 as 1:4.
    /// </summary>
    public static string ScaleText(double s) => s >= 1 ? $"{F(s)}:1" : $"1:{F(1 / s)}";
}
