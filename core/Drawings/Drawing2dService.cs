/*
 * Builds a text report of the active drawing or fragment. For each view, or for a fragment's
 * active container, it counts objects by DrawingApi.Kind and appends the geometry box. When a kind
 * is requested, it lists the matching objects under addresses such as "line[3]", which
 * DrawingApi.Find resolves back to the same object.
 */
using Kompas6Constants;
using KompasAPI7;
using static Kompas.Mcp.Core.Drawings.DrawingApi;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Осмотр объектов активного чертежа или фрагмента.</summary>
public sealed class Drawing2dService(KompasSession session)
{
    private readonly KompasSession _session = session;

    /// <summary>Объекты по типам на виде viewNumber (null — на всех); kind (не all, dimension — все размеры) — подробно, не больше limit.</summary>
    public Task<DrawingObjectsReport> DescribeActiveAsync(string kind, int? viewNumber, int limit, CancellationToken ct) => _session.RunAsync(app =>
    {
        // Unlike DrawingApi.Drawing, this accepts fragments as well.
        var doc = app.ActiveDocument as IKompasDocument2D
            ?? throw new InvalidOperationException("Активный документ — не чертёж и не фрагмент: откройте .cdw/.frw (document_open) или создайте (document_create).");
        kind = (kind ?? "").Trim();
        List<string> lines = [];
        // Fragments have no views, so viewNumber is ignored and the active container forms one
        // group; for a drawing, a negative viewNumber selects the main view through
        // DrawingApi.View.
        var groups = doc.DocumentType == DocumentTypeEnum.ksDocumentFragment ? [("Фрагмент", doc.ActiveContainer.Objects)]
            : (viewNumber is { } n ? [View(doc, n)] : doc.Views).Select(v => ($"Вид {v.Number} «{v.Name}»", v.DrawingContainer.Objects));
        foreach (var (title, objects) in groups)
        {
            // GroupBy keeps the original order within each group, so index i here matches the one
            // DrawingApi.Find counts for that kind.
            var kinds = objects.GroupBy(Kind).ToList();
            lines.Add($"{title}: {(kinds.Count == 0 ? "пусто" : string.Join(", ", kinds.Select(g => $"{g.Key} {g.Count()}")))}"
                + (Box(objects) is { } b ? $"; габарит геометрии ({F(b.X1)}, {F(b.Y1)})–({F(b.X2)}, {F(b.Y2)}) мм" : "") + ".");
            if (kind is "" or "all")
                continue;
            // "dimension" matches every address containing "Dimension[", including
            // sketchDimension[0] and radialDimension[2]; any other kind must match the address
            // prefix, case-insensitively.
            var chosen = kinds.SelectMany(g => g.Select((o, i) => (o, Address: $"{g.Key}[{i}]")))
                .Where(a => kind.Equals("dimension", StringComparison.OrdinalIgnoreCase) ? a.Address.Contains("Dimension[") : a.Address.StartsWith(kind + "[", StringComparison.OrdinalIgnoreCase)).ToList();
            lines.AddRange(chosen.Take(Math.Max(limit, 0)).Select(a => $"  {a.Address}: {Detail(a.o)}"));
            // For example, 25 matches with limit 10 print ten lines plus "… ещё 15".
            if (chosen.Count > limit)
                lines.Add($"  … ещё {chosen.Count - limit} (limit={limit})");
        }
        return new DrawingObjectsReport(string.Join("\n", lines));
    }, ct);

    /// <summary>
    /// Dimensions with a positive measured value show the prefix, then either the override text or
    /// the Ø/R symbol plus value, then tolerance and suffix, with the measured value added after an
    /// override and whether the dimension is tied to geometry. Other symbols show their text and
    /// first point, and line style 4 is labelled невидимая.
    /// </summary>
    private static string Detail(IDrawingObject o) => o switch
    {
        ILineSegment l => $"({F(l.X1)}, {F(l.Y1)})–({F(l.X2)}, {F(l.Y2)}), длина {F(Math.Sqrt(Math.Pow(l.X2 - l.X1, 2) + Math.Pow(l.Y2 - l.Y1, 2)))}"
            + (l.Style == 4 ? ", невидимая" : ""),
        ICircle c => $"центр ({F(c.Xc)}, {F(c.Yc)}), R{F(c.Radius)}",
        IArc a => $"центр ({F(a.Xc)}, {F(a.Yc)}), R{F(a.Radius)}, от {F(a.Angle1)}° до {F(a.Angle2)}°",
        IDrawingText t => $"«{t.Str}» в ({F(t.X)}, {F(t.Y)})",
        ISymbol2D { Value: > 0 } s => $"{s.Prefix}{(s.Text.Length > 0 ? s.Text : s.SymbolType switch { ksSymbol2DTypeEnum.ksDiametralDimension => "Ø", ksSymbol2DTypeEnum.ksRadialDimension => "R", _ => "" } + F(s.Value))}"
            + $"{(s.SymbolType == ksSymbol2DTypeEnum.ksAngularDimension ? "°" : "")}{(s.Tolerance.Length > 0 ? " " + s.Tolerance : "")}{s.Suffix}"
            + (s.Text.Length > 0 ? $" (измерено {F(s.Value)})" : "") + (s.BaseObject is null ? ", свободный" : ", ассоциативный"),
        ISymbol2D s => (s.Text.Length > 0 ? $"«{s.Text}» " : "") + $"в ({F(s.Points[0])}, {F(s.Points[1])})",
        _ => o.GetGabarit(out var x1, out var y1, out var x2, out var y2) ? $"габарит ({F(x1)}, {F(y1)})–({F(x2)}, {F(y2)})" : "без габарита",
    };
}
