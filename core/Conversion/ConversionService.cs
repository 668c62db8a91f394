/*
 * Moves 3D data in and out of KOMPAS. It imports a model file into a new part or assembly, saves
 * the active model in an exchange format, and reads the triangle meshes of every open 3D document
 * for preview. All KOMPAS work runs inside session.RunAsync. The caller's prepare callback runs
 * there before a new document is added. Existing resolves a path to a full, existing file and is
 * shared with the drawing importer.
 */
using Kompas.Mcp.Core.Documents;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Conversion;

/// <summary>Импорт и экспорт 3D-моделей, сетки открытых документов для превью; prepare — на потоке КОМПАС перед сменой активного документа.</summary>
public sealed class ConversionService(KompasSession session)
{
    /// <summary>Импортирует модель в новый активный документ; true — результат можно закрыть без потерь.</summary>
    public Task<bool> ImportModelAsync(
        string path, ModelImportFormat format, DocumentType type, bool createComponentFiles, Action prepare)
    {
        var full = Existing(path);
        // Any document type ordered after Assembly is refused, which leaves only part and
        // assembly.
        if (type > DocumentType.Assembly)
            throw new ArgumentException("Модель импортируется в деталь или сборку: type — part | assembly.");
        return session.RunAsync(app =>
        {
            prepare();
            var doc = (IKompasDocument3D)app.Documents.Add(type == DocumentType.Part ? DocumentTypeEnum.ksDocumentPart : DocumentTypeEnum.ksDocumentAssembly, true);
            // ModelImportFormat follows the order of the converter's formats
            if (doc.LoadFromAdditionFormat(full, (D3FormatConvType)format, createComponentFiles))
                return !doc.Changed;
            // A failed load closes the new document without saving, so no empty document stays
            // open.
            doc.Close(DocumentCloseOptions.kdDoNotSaveChanges);
            throw new InvalidOperationException($"КОМПАС не прочитал {full} как {ModelImportFormats.Describe(format)}: файл повреждён, пуст или не этого формата.");
        });
    }

    /// <summary>Записывает активную деталь или сборку в файл.</summary>
    public Task ExportModelAsync(string path, ModelExportFormat format, bool binary)
    {
        var full = Path.GetFullPath(path);
        return session.RunAsync(app =>
        {
            var doc = ActiveModel.Document(app);
            // The target folder is created first, so a save into a new directory can succeed.
            Directory.CreateDirectory(Path.GetDirectoryName(full)!);
            // STL has its own converter value, while the STEP variants are offsets from AP203:
            // Ap214, which is 1, becomes AP203 plus one. Ap203, Ap214 and Ap242 must therefore
            // follow the converter's STEP order.
            if (!doc.SaveAsToAdditionFormat(full, format == ModelExportFormat.Stl ? D3FormatConvType.format_STL : D3FormatConvType.format_STEP_AP203 + (int)format, binary))
                throw new InvalidOperationException($"КОМПАС не записал {full}.");
        });
    }

    /// <summary>Сетки всех открытых деталей и сборок, по цветам тел.</summary>
    public Task<OpenMeshes> ExportOpenMeshesAsync(CancellationToken ct) => session.RunAsync(app =>
    {
        List<DocumentMesh> list = [];
        // Non-3D documents are skipped but keep their slot, so Index is the position in
        // app.Documents.
        for (int i = 0; i < app.Documents.Count; i++)
        {
            if (app.Documents[i] is not IKompasDocument3D doc) continue;
            DocumentMesh mesh = new(i, doc.Name.Length > 0 ? doc.Name : doc.TopPart.Name,
                doc.DocumentType == DocumentTypeEnum.ksDocumentPart ? DocumentType.Part : DocumentType.Assembly, doc == app.ActiveDocument, 0, null);
            try
            {
                // Bodies are grouped by colour and transparency, one MeshGroup for each group, and
                // the triangle count is the index count divided by three.
                MeshGroup[] groups = [.. doc.TopPart.ResultBodies.GroupBy(b => (b.ColorParam.Color, b.ColorParam.Transparency)).Select(Group)];
                list.Add(mesh with { Triangles = groups.Sum(g => g.Indices.Length / 3), Groups = groups });
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // A document whose mesh cannot be read is still listed with its error instead of
                // failing the whole call; cancellation is not caught.
                list.Add(mesh with { Error = "сетку прочитать не удалось: " + e.Message });
            }
        }
        return new OpenMeshes(list);
    }, ct);

    private static MeshGroup Group(IGrouping<(int Color, double Transparency), IBody7> bodies)
    {
        // Each triangle takes 12 numbers. Positions keep the first nine. Each of those nine slots
        // is given the normal component at 9 plus k mod 3, so slot 4 of the first triangle reads
        // m[10], the normal's y.
        double[] m = [.. bodies.SelectMany(b => b.GetTessellation())];
        // 12 numbers a triangle: three corners, then the normal, which each corner takes
        float[] p = [.. m.Where((_, k) => k % 12 < 9).Select(v => (float)v)], n = [.. m.Select((_, k) => (float)m[k - k % 12 + 9 + k % 3]).Where((_, k) => k % 12 < 9)];
        var (c, t) = bodies.Key;
        // Red, green and blue are the bytes at bits 16, 8 and 0. Opacity is 1 − t, so 0.25
        // transparency gives 0.75. Indices simply count the vertices, because none are shared.
        return new((byte)(c >> 16), (byte)(c >> 8), (byte)c, (float)(1 - t), p, n, [.. Enumerable.Range(0, p.Length / 3).Select(i => (uint)i)]);
    }

    internal static string Existing(string path) =>
        Path.GetFullPath(path) is var full && File.Exists(full) ? full : throw new ArgumentException($"Файл не найден: {full}");
}
