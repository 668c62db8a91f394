/*
 * Imports a DXF or DWG file into a new KOMPAS fragment or drawing, saves it, and reports what it
 * contains. When an output path is given, its extension decides the document type; otherwise
 * target does. The save path defaults to the source path with .frw or .cdw. Inside the session the
 * code loads the file, refuses an empty result, saves, then counts and measures the objects.
 */
using Kompas.Mcp.Core.Documents;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Conversion;

/// <summary>Импорт плоских чертежей AutoCAD во фрагмент или чертёж КОМПАС.</summary>
public sealed class DrawingImportService(KompasSession session)
{
    /// <summary>
    /// Names drawing object types 1 to 5 in order; other type codes fall back to the enum's name.
    /// </summary>
    private static readonly string[] Words = ["отрезки", "окружности", "дуги", "точки", "тексты"];

    /// <summary>
    /// Импортирует и сохраняет результат (outputPath или рядом с исходником); пустой результат — отказ.
    /// prepare выполняется на потоке КОМПАС перед сменой активного документа.
    /// </summary>
    public Task<ImportedDrawing> ImportAsync(
        string path, DrawingExchangeFormat format, string? outputPath, DocumentType target, bool open, Action prepare)
    {
        var full = ConversionService.Existing(path);
        var saved = string.IsNullOrWhiteSpace(outputPath) ? null : Path.GetFullPath(outputPath.Trim());
        // An output extension overrides target, so a .cdw path yields a drawing even if a fragment
        // was asked for. Without outputPath, target must be fragment or drawing.
        target = Path.GetExtension(saved)?.ToLowerInvariant() switch
        {
            null when target is DocumentType.Fragment or DocumentType.Drawing => target,
            null => throw new ArgumentException("target — fragment | drawing."),
            ".frw" => DocumentType.Fragment,
            ".cdw" => DocumentType.Drawing,
            var ext => throw new ArgumentException($"outputPath с расширением '{ext}' не подходит: нужно .frw (фрагмент) или .cdw (чертёж)."),
        };
        saved ??= Path.ChangeExtension(full, target == DocumentType.Fragment ? ".frw" : ".cdw");
        return session.RunAsync(app =>
        {
            // prepare runs only when the new document is opened visibly.
            if (open) prepare();
            var doc = (IKompasDocument2D)app.Documents.Add(target == DocumentType.Fragment ? DocumentTypeEnum.ksDocumentFragment : DocumentTypeEnum.ksDocumentDrawing, open);
            // A failed load and a load with no objects are treated alike: the document is closed
            // unsaved and the call throws.
            var objects = doc.LoadFromAdditionFormat(full) ? doc.ActiveContainer.Objects : [];
            if (objects.Length == 0)
            {
                doc.Close(DocumentCloseOptions.kdDoNotSaveChanges);
                throw new InvalidOperationException($"Импорт {full} дал пустой результат: КОМПАС не прочитал этот {DrawingExchangeFormats.Describe(format)}.");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(saved)!);
            if (!doc.SaveAs(saved))
            {
                doc.Close(DocumentCloseOptions.kdDoNotSaveChanges);
                throw new InvalidOperationException($"КОМПАС не сохранил {saved}.");
            }
            // The boxes of objects that report one are combined into an extent: the largest right
            // edge minus the smallest left edge. Boxes from 0 to 10 and from 5 to 30 give 30, and
            // no boxes give 0.
            var boxes = objects.Select(o => o.GetGabarit(out var x1, out var y1, out var x2, out var y2) ? new[] { x1, y1, x2, y2 } : null).OfType<double[]>().ToList();
            double Extent(int k) => boxes.Count == 0 ? 0 : boxes.Max(b => b[k + 2]) - boxes.Min(b => b[k]);
            var content = new DrawingContent(objects.GroupBy(o => Words.ElementAtOrDefault((int)o.DrawingObjectType - 1) ?? o.DrawingObjectType.ToString())
                .ToDictionary(g => g.Key, g => g.Count()), Extent(0), Extent(1));
            // A document that was not opened is closed after saving, so Opened is true then only
            // if that close fails.
            return new ImportedDrawing(doc.PathName, format, open || !doc.Close(DocumentCloseOptions.kdDoNotSaveChanges), content);
        });
    }
}
