using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Documents;

/// <summary>
/// Документы КОМПАС: создание, открытие, активация, сохранение, закрытие, список и свойства детали.
/// prepare выполняется на потоке КОМПАС перед сменой активного документа.
/// </summary>
public sealed class DocumentService(KompasSession session)
{
    // Порядок — как в DocumentType.
    private static readonly (DocumentTypeEnum Kompas, string Extension)[] Kinds =
    [
        (DocumentTypeEnum.ksDocumentPart, ".m3d"), (DocumentTypeEnum.ksDocumentAssembly, ".a3d"),
        (DocumentTypeEnum.ksDocumentDrawing, ".cdw"), (DocumentTypeEnum.ksDocumentFragment, ".frw"),
        (DocumentTypeEnum.ksDocumentSpecification, ".spw"), (DocumentTypeEnum.ksDocumentTextual, ".kdw"),
    ];

    private readonly KompasSession _session = session;

    public Task<DocumentInfo> CreateAsync(DocumentType type, string? name, string? marking, bool activate, Action prepare)
    {
        if ((name ?? marking) is not null && type > DocumentType.Assembly)
            throw new ArgumentException("Наименование и обозначение бывают только у детали и сборки (part, assembly).");
        return _session.RunAsync(app =>
        {
            prepare();
            var doc = app.Documents.Add(Kinds[(int)type].Kompas, activate);
            if (doc is IKompasDocument3D model)
            {
                if (name is not null) model.TopPart.Name = name;
                if (marking is not null) model.TopPart.Marking = marking;
            }
            return Info(app, doc, detail: true);
        });
    }

    public Task<DocumentInfo> OpenAsync(string path, bool readOnly, bool activate, Action prepare)
    {
        var full = Path.GetFullPath(path);
        if (!File.Exists(full))
            throw new ArgumentException($"Файл не найден: {full}");
        return _session.RunAsync(app =>
        {
            prepare();
            return Info(app, app.Documents.Open(full, activate, readOnly)
                ?? throw new InvalidOperationException($"КОМПАС не открыл {full}: файл повреждён или не его."), detail: true);
        });
    }

    /// <summary>Активирует открытый документ по номеру из списка; changed — сменился ли активный.</summary>
    public Task<(DocumentInfo Doc, bool Changed)> ActivateAsync(int index, Action prepare) => _session.RunAsync(app =>
    {
        var docs = All(app);
        if (index < 0 || index >= docs.Count)
            throw new ArgumentException($"Документа [{index}] нет: открыто {docs.Count}, см. document_list.");
        var changed = docs[index] != app.ActiveDocument;
        if (changed)
        {
            prepare();
            app.ActiveDocument = docs[index];
        }
        return (Info(app, docs[index], detail: false), changed);
    });

    /// <summary>Закрывает активный документ; false — КОМПАС отказался закрыть.</summary>
    public Task<bool> CloseAsync(bool save, Action prepare) => _session.RunAsync(app =>
    {
        var doc = Active(app);
        if (save && doc.PathName.Length == 0)
            throw new InvalidOperationException("Документ ещё не сохранялся: сначала document_save(path).");
        prepare();
        return doc.Close(save ? DocumentCloseOptions.kdSaveChanges : DocumentCloseOptions.kdDoNotSaveChanges);
    });

    /// <summary>Закрывает все документы экземпляра без сохранения; возвращает их число.</summary>
    public Task<int> CloseAllAsync(Action prepare) => _session.RunAsync(app =>
    {
        prepare();
        return All(app).Count(d => d.Close(DocumentCloseOptions.kdDoNotSaveChanges));
    });

    public Task SaveAsync() => _session.RunAsync(app =>
    {
        var doc = Active(app);
        if (doc.PathName.Length == 0)
            throw new ArgumentException("Новый документ ещё не сохранялся: передайте path.");
        if (doc.ReadOnly || !doc.Save())
            throw new InvalidOperationException($"КОМПАС не сохранил {doc.PathName}" + (doc.ReadOnly ? ": документ только для чтения, сохраните под другим именем." : "."));
    });

    /// <summary>Сохраняет активный документ по пути; возвращает записанный путь.</summary>
    public Task<string> SaveAsAsync(string path) => _session.RunAsync(app =>
    {
        var doc = Active(app);
        var type = (DocumentType)Array.FindIndex(Kinds, k => k.Kompas == doc.DocumentType);
        var extension = Kinds[(int)type].Extension;
        var full = Path.GetFullPath(path.Trim());
        var given = Path.GetExtension(full);
        if (given.Length == 0)
            full += extension;
        else if (!given.Equals(extension, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException($"Расширение {given} не подходит документу типа {type}: нужно {extension}.");
        if (All(app).Any(d => d != doc && string.Equals(d.PathName, full, StringComparison.OrdinalIgnoreCase)))
            throw new InvalidOperationException($"{full} открыт в КОМПАС другим документом: закройте его или выберите другой путь.");
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        return doc.SaveAs(full) ? doc.PathName : throw new InvalidOperationException($"КОМПАС не сохранил {full}.");
    });

    public Task<IReadOnlyList<DocumentInfo>> ListAsync() => _session.RunAsync(app =>
        (IReadOnlyList<DocumentInfo>)All(app).Select(d => Info(app, d, detail: false)).ToList());

    /// <summary>Активный документ или null, если его нет.</summary>
    public Task<DocumentInfo?> GetActiveAsync() => _session.RunAsync(app =>
        app.ActiveDocument is { } doc ? Info(app, doc, detail: true) : null);

    /// <summary>Меняет переданное (null — не трогать) и возвращает прочитанное после записи.</summary>
    public Task<PartIdentity> SetPartIdentityAsync(string? name, string? marking) => _session.RunAsync(app =>
    {
        var part = ActiveModel.Part(app);
        if (name is not null) part.Name = name;
        if (marking is not null) part.Marking = marking;
        return new PartIdentity(part.Name, part.Marking ?? "");
    });

    public Task<PartMaterial> SetPartMaterialAsync(string material, double density) => _session.RunAsync(app =>
    {
        if (ActiveModel.Document(app).DocumentType != DocumentTypeEnum.ksDocumentPart)
            throw new InvalidOperationException("Материал задаётся детали, а активный документ — сборка.");
        var part = ActiveModel.Part(app);
        part.SetMaterial(material.Trim(), density);
        return new PartMaterial(part.Material, part.Density);
    });

    private static IKompasDocument Active(IApplication app) =>
        app.ActiveDocument ?? throw new InvalidOperationException("Нет активного документа.");

    private static List<IKompasDocument> All(IApplication app) =>
        [.. Enumerable.Range(0, app.Documents.Count).Select(i => app.Documents[i])];

    private static DocumentInfo Info(IApplication app, IKompasDocument doc, bool detail)
    {
        var part = detail ? (doc as IKompasDocument3D)?.TopPart : null;
        var isPart = doc.DocumentType == DocumentTypeEnum.ksDocumentPart;
        return new((DocumentType)Array.FindIndex(Kinds, k => k.Kompas == doc.DocumentType), doc.Name, doc.PathName,
            doc == app.ActiveDocument, doc.Changed, doc.ReadOnly,
            part?.Name, part?.Marking, isPart ? part?.Material : null, isPart ? part?.Density : null);
    }
}
