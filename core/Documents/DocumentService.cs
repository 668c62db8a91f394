/*
 * Runs document commands through session.RunAsync, while checks that need no KOMPAS throw
 * synchronously before anything is queued. Calls that add, activate or close documents invoke the
 * caller's prepare action inside the run, just before the document set or the active document
 * changes. The Kinds table maps each DocumentType, by its index, to a KOMPAS constant and a file
 * extension. Info reads any document back from KOMPAS into a DocumentInfo, so replies show what
 * KOMPAS holds rather than what was asked for.
 */
using KompasAPI7;
using static Kompas6Constants.DocumentCloseOptions;
using static Kompas6Constants.DocumentTypeEnum;

namespace Kompas.Mcp.Core.Documents;

/// <summary>Документы КОМПАС; prepare — перед сменой активного.</summary>
public sealed class DocumentService(KompasSession session)
{
    // Порядок — как в DocumentType.
    private static readonly (Kompas6Constants.DocumentTypeEnum Kompas, string Extension)[] Kinds =
        [(ksDocumentPart, ".m3d"), (ksDocumentAssembly, ".a3d"), (ksDocumentDrawing, ".cdw"), (ksDocumentFragment, ".frw"), (ksDocumentSpecification, ".spw"), (ksDocumentTextual, ".kdw")];

    /// <summary>
    /// Name and marking are refused for any type after Assembly, which relies on the enum order
    /// Part, Assembly, Drawing and so on; for example, a Drawing with name "Вал" throws before
    /// reaching KOMPAS.
    /// </summary>
    public Task<DocumentInfo> CreateAsync(DocumentType type, string? name, string? marking, bool activate, Action prepare) =>
        (name ?? marking) is not null && type > DocumentType.Assembly
            ? throw new ArgumentException("Наименование и обозначение бывают только у детали и сборки (part, assembly).")
            : session.RunAsync(app =>
            {
                prepare();
                // Kinds is indexed by the DocumentType value, so its rows must follow the enum
                // order.
                var doc = app.Documents.Add(Kinds[(int)type].Kompas, activate);
                // Only 3D documents carry name and marking, and 2D types with either one were
                // already refused above.
                if (doc is IKompasDocument3D model)
                    SetIdentity(model.TopPart, name, marking);
                return Info(app, doc);
            });

    public Task<DocumentInfo> OpenAsync(string path, bool readOnly, bool activate, Action prepare)
    {
        // The existence check runs before queuing, so a missing file throws at once and names the
        // fully resolved path.
        var full = Path.GetFullPath(path);
        return !File.Exists(full) ? throw new ArgumentException($"Файл не найден: {full}") : session.RunAsync(app =>
        {
            prepare();
            // A null from Documents.Open becomes an error instead of a DocumentInfo.
            return Info(app, app.Documents.Open(full, activate, readOnly)
                ?? throw new InvalidOperationException($"КОМПАС не открыл {full}: файл повреждён или не его."));
        });
    }

    /// <summary>Changed — сменился ли активный.</summary>
    public Task<(DocumentInfo Doc, bool Changed)> ActivateAsync(int index, Action prepare) => session.RunAsync(app =>
    {
        // The index counts in the same order that All and ListAsync use, so a number from
        // document_list picks that document; out of range gives null and then the error.
        var doc = All(app).ElementAtOrDefault(index)
            ?? throw new ArgumentException($"Документа [{index}] нет: открыто {app.Documents.Count}, см. document_list.");
        // prepare runs only on a real change, so activating the current document reports
        // Changed=false and touches nothing.
        var changed = doc != app.ActiveDocument;
        if (changed)
        {
            prepare();
            app.ActiveDocument = doc;
        }
        return (Info(app, doc), changed);
    });

    /// <summary>false — КОМПАС отказался закрыть.</summary>
    public Task<bool> CloseAsync(bool save, Action prepare) => session.RunAsync(app =>
    {
        var doc = Active(app);
        // A document with an empty PathName has never been saved and has nowhere to save to, so it
        // is refused before prepare runs.
        if (save && doc.PathName.Length == 0)
            throw new InvalidOperationException("Документ ещё не сохранялся: сначала document_save(path).");
        prepare();
        // Close's bool is returned as is; false means KOMPAS declined.
        return doc.Close(save ? kdSaveChanges : kdDoNotSaveChanges);
    });

    /// <summary>Без сохранения; число закрытых.</summary>
    public Task<int> CloseAllAsync(Action prepare) => session.RunAsync(app =>
    {
        prepare();
        // Count's predicate closes each document and counts the successes; All first copies the
        // collection, so closing doesn't shift the positions being walked.
        return All(app).Count(d => d.Close(kdDoNotSaveChanges));
    });

    public Task SaveAsync() => session.RunAsync(app =>
    {
        var doc = Active(app);
        if (doc.PathName.Length == 0)
            throw new ArgumentException("Новый документ ещё не сохранялся: передайте path.");
        // ReadOnly is checked first, so Save is never tried on a read-only document, and only then
        // does the message add the reason.
        if (doc.ReadOnly || !doc.Save())
            throw new InvalidOperationException($"КОМПАС не сохранил {doc.PathName}" + (doc.ReadOnly ? ": документ только для чтения, сохраните под другим именем." : "."));
    });

    public Task<string> SaveAsAsync(string path) => session.RunAsync(app =>
    {
        var doc = Active(app);
        var type = TypeOf(doc);
        var extension = Kinds[(int)type].Extension;
        var full = Path.GetFullPath(path.Trim());
        var given = Path.GetExtension(full);
        // A path without an extension gets the type's extension, so "C:\out\shaft" for a part
        // becomes "C:\out\shaft.m3d"; any other extension is refused, compared case-insensitively.
        if (given.Length == 0)
            full += extension;
        else if (!given.Equals(extension, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException($"Расширение {given} не подходит документу типа {type}: нужно {extension}.");
        // Refuses a path held by another open document, but the document may still be saved over
        // its own path.
        if (All(app).Any(d => d != doc && string.Equals(d.PathName, full, StringComparison.OrdinalIgnoreCase)))
            throw new InvalidOperationException($"{full} открыт в КОМПАС другим документом: закройте его или выберите другой путь.");
        // Creates missing folders so that SaveAs can write into a new directory.
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        // Returns the PathName that KOMPAS reports after saving rather than the requested path.
        return doc.SaveAs(full) ? doc.PathName : throw new InvalidOperationException($"КОМПАС не сохранил {full}.");
    });

    public Task<IReadOnlyList<DocumentInfo>> ListAsync() => session.RunAsync(app =>
        (IReadOnlyList<DocumentInfo>)[.. All(app).Select(d => Info(app, d))]);

    public Task<DocumentInfo?> GetActiveAsync() => session.RunAsync(app => app.ActiveDocument is { } doc ? Info(app, doc) : null);

    /// <summary>null — не трогать; возвращает прочитанное после записи.</summary>
    public Task<PartIdentity> SetPartIdentityAsync(string? name, string? marking) => session.RunAsync(app =>
    {
        // ActiveModel.Part throws unless the active document is a part or assembly, and a null
        // Marking reads back as "".
        var part = SetIdentity(ActiveModel.Part(app), name, marking);
        return new PartIdentity(part.Name, part.Marking ?? "");
    });

    public Task<PartMaterial> SetPartMaterialAsync(string material, double density) => session.RunAsync(app =>
    {
        var doc = ActiveModel.Document(app);
        // IKompasDocument3D also covers assemblies, so this check keeps materials to parts.
        if (doc.DocumentType != ksDocumentPart)
            throw new InvalidOperationException("Материал задаётся детали, а активный документ — сборка.");
        doc.TopPart.SetMaterial(material.Trim(), density);
        return new PartMaterial(doc.TopPart.Material, doc.TopPart.Density);
    });

    private static IPart7 SetIdentity(IPart7 part, string? name, string? marking)
    {
        if (name is not null) part.Name = name;
        if (marking is not null) part.Marking = marking;
        return part;
    }

    private static IKompasDocument Active(IApplication app) => app.ActiveDocument ?? throw new InvalidOperationException("Нет активного документа.");

    /// <summary>
    /// Copies the documents into a list so callers can close them while iterating.
    /// </summary>
    private static List<IKompasDocument> All(IApplication app) => [.. Enumerable.Range(0, app.Documents.Count).Select(i => app.Documents[i])];

    private static DocumentType TypeOf(IKompasDocument doc) => (DocumentType)Array.FindIndex(Kinds, k => k.Kompas == doc.DocumentType);

    private static DocumentInfo Info(IApplication app, IKompasDocument doc)
    {
        // Name and marking come from any 3D TopPart, but material and density only from parts, and
        // 2D documents get nulls throughout.
        var part = (doc as IKompasDocument3D)?.TopPart;
        var isPart = doc.DocumentType == ksDocumentPart;
        return new(TypeOf(doc), doc.Name, doc.PathName, doc == app.ActiveDocument, doc.Changed, doc.ReadOnly,
            part?.Name, part?.Marking, isPart ? part?.Material : null, isPart ? part?.Density : null);
    }
}
