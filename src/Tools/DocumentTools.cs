/*
 * Exposes KOMPAS document operations as MCP tools that return Russian status text. Every tool
 * first awaits KompasSession.ConnectAsync, then delegates to DocumentService. Create, Open, Close
 * and index activation also pass PartModeler.ResetOnSta as the prepare argument. Save and
 * SetPartInfo do not pass it. Invalid arguments and refusals from the service surface as
 * exceptions rather than as text. List assembles one line per open document and then appends the
 * detailed block built by Active for the active document.
 */
using System.ComponentModel;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Documents;
using Kompas.Mcp.Core.Modeling;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>
/// Инструменты работы с документами КОМПАС: создание, открытие, сохранение,
/// закрытие, список открытых документов и свойства детали.
/// </summary>
[McpServerToolType]
public sealed class DocumentTools
{
    /// <summary>
    /// Shared by all tools and set once in the constructor; the class keeps no other state between
    /// calls.
    /// </summary>
    private readonly KompasSession _session;
    private readonly DocumentService _docs;
    private readonly PartModeler _modeler;

    public DocumentTools(KompasSession session, DocumentService docs, PartModeler modeler)
    {
        _session = session;
        _docs = docs;
        _modeler = modeler;
    }

    [McpServerTool(Name = "document_create", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Создать новый документ и сделать его активным. Хендлы «sk_…»/«op_…» "
        + "прежнего документа сбрасываются.")]
    public async Task<string> Create(
        [Description("part | assembly | drawing | fragment | specification | text")]
        string type,
        [Description("Наименование (дерево, штамп, спецификация) — только part/assembly")]
        string? name = null,
        [Description("Обозначение по ЕСКД — только part/assembly")]
        string? marking = null)
    {
        await _session.ConnectAsync();
        DocumentInfo created = await _docs.CreateAsync(
            DocumentTypes.Parse(type), name, marking, activate: true, prepare: _modeler.ResetOnSta);
        // With no PartName, for example for a drawing, only the type is reported. With a name but
        // an empty marking, the sentence ends right after the name.
        return created.PartName is null
            ? $"Создан документ типа {created.Type}."
            : $"Создан документ типа {created.Type}: наименование «{created.PartName}»"
              + (string.IsNullOrEmpty(created.PartMarking)
                  ? "."
                  : $", обозначение «{created.PartMarking}».");
    }

    [McpServerTool(Name = "document_open", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Открыть документ с диска (path) или сделать активным уже открытый (index — так "
        + "достаётся и несохранённый). Смена документа сбрасывает хендлы sk_…/op_… прежнего.")]
    public async Task<string> Open(
        [Description("Полный путь к файлу")] string? path = null,
        [Description("Номер уже открытого документа из СВЕЖЕГО document_list (с 0; новый встаёт в начало)")]
        int? index = null,
        [Description("Открыть только для чтения (с path)")] bool readOnly = false)
    {
        // Both null or both set gives true == true and throws. Exactly one set gives false == true
        // and passes. This enforces exactly one of path or index.
        if ((path is null) == (index is null))
            throw new ArgumentException(
                "Передайте ровно одно: path — открыть файл, index — активировать открытый документ из document_list.");
        // readOnly applies only when opening from disk, so combining it with index is rejected
        // instead of being silently ignored.
        if (index is not null && readOnly)
            throw new ArgumentException(
                "readOnly только с path: уже открытый документ активируется в том режиме, в каком открыт.");

        // The argument checks come before connecting, so bad input fails without touching the
        // session.
        await _session.ConnectAsync();
        if (index is int idx)
            return await Activate(idx);

        // path is non-null here because the exclusive check above leaves only the path branch when
        // index is null.
        DocumentInfo doc = await _docs.OpenAsync(path!, readOnly, activate: true, prepare: _modeler.ResetOnSta);
        return $"Открыт документ: {doc.Name} ({doc.Type}).";
    }

    [McpServerTool(Name = "document_close", ReadOnly = false, Destructive = true, OpenWorld = false)]
    [Description("Закрыть активный документ; без save=true несохранённое теряется. all=true закрывает "
        + "ВСЕ документы экземпляра без сохранения, включая чужие.")]
    public async Task<string> Close(
        [Description("Сохранить изменения")] bool save = false,
        [Description("Закрыть ВСЕ открытые документы без сохранения")] bool all = false)
    {
        await _session.ConnectAsync();
        // The all branch ignores save and reports the count returned by CloseAllAsync.
        if (all)
        {
            int count = await _docs.CloseAllAsync(prepare: _modeler.ResetOnSta);
            return $"Закрыто документов: {count} (без сохранения).";
        }

        // A false result is turned into an exception by the throw expression, so the caller never
        // receives success text for a document that is still open.
        bool closed = await _docs.CloseAsync(save, prepare: _modeler.ResetOnSta);
        return closed
            ? "Документ закрыт."
            : throw new InvalidOperationException(
                "КОМПАС отказался закрыть документ (Close вернул FALSE): он остался открытым.");
    }

    [McpServerTool(Name = "document_save", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description("Сохранить активный документ. Файл, открытый в КОМПАС другим документом, не "
        + "перезаписывается — будет ошибка.")]
    public async Task<string> Save(
        [Description("Полный путь с расширением (.m3d | .a3d | .cdw | .frw), обязателен для нового "
            + "документа; каталог создаётся сам; пусто — на прежнее место")]
        string? path = null)
    {
        await _session.ConnectAsync();
        // A null, empty or whitespace path saves in place through SaveAsync. Anything else goes
        // through SaveAsAsync, and the path that call returns is reported.
        if (string.IsNullOrWhiteSpace(path))
        {
            await _docs.SaveAsync();
            return "Документ сохранён.";
        }

        string saved = await _docs.SaveAsAsync(path);
        return $"Сохранено: {saved}";
    }

    [McpServerTool(Name = "set_part_info", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description("Свойства активной детали (сборки): наименование и обозначение (дерево, штамп, "
        + "спецификация), материал с плотностью (масса в МЦХ; у нового — сталь 7.86 г/см³). "
        + "Непереданное не меняется.")]
    public async Task<string> SetPartInfo(
        [Description("Наименование")] string? name = null,
        [Description("Обозначение по ЕСКД")] string? marking = null,
        [Description("Материал («PLA», «Сталь 45 ГОСТ 1050-2013»); только вместе с density")] string? material = null,
        [Description("Плотность, г/см³ (не кг/м³): PLA 1.24, PETG 1.27, ABS 1.04, алюминий 2.70")]
        double? density = null)
    {
        // Validation runs before connecting, so rejected combinations never reach KOMPAS.
        PartInfoInput.Validate(name, marking, material, density);

        await _session.ConnectAsync();
        var parts = new List<string>();
        // Identity is written only if at least one of name or marking is given. The reply shows
        // the resulting identity returned by the service, which may include a value that was not
        // passed.
        if (name is not null || marking is not null)
        {
            PartIdentity identity = await _docs.SetPartIdentityAsync(name, marking);
            parts.Add($"наименование «{identity.Name}»"
                + (identity.Marking.Length == 0 ? "" : $", обозначение «{identity.Marking}»"));
        }

        if (material is not null)
        {
            // density!.Value relies on density being present whenever material is; a null density
            // here would make .Value throw InvalidOperationException.
            PartMaterial info = await _docs.SetPartMaterialAsync(material, density!.Value);
            // The invariant culture keeps a dot as the decimal separator, and F3 turns 7.86 into
            // "7.860".
            parts.Add(FormattableString.Invariant(
                $"материал «{info.Name}», плотность {info.Density:F3} г/см³"));
        }

        // Sections are joined with "; ". When only material is set, only the material section
        // appears.
        return $"Деталь: {string.Join("; ", parts)}.";
    }

    [McpServerTool(Name = "document_list", ReadOnly = true, OpenWorld = false)]
    [Description("Открытые документы (номер, тип, имя, путь, отметки) и подробно об активном: "
        + "несохранённые изменения, только чтение, материал детали. Ничего не активирует; "
        + "активировать — document_open(index). Геометрия — describe_model.")]
    public async Task<string> List()
    {
        await _session.ConnectAsync();
        IReadOnlyList<DocumentInfo> all = await _docs.ListAsync();
        // An empty list short-circuits before any per-document formatting.
        if (all.Count == 0)
            return "Открытых документов нет.";

        // The detailed block is fetched only when some entry has Active exactly true; false or
        // unreadable (null) flags do not trigger it.
        string active = all.Any(d => d.Active == true) ? "\n" + await Active() : "";
        // i is the position in the list as returned by ListAsync, which is the number
        // document_open expects for index.
        IEnumerable<string> lines = all.Select((d, i) =>
        {
            string path = string.IsNullOrEmpty(d.PathName) ? "не сохранён" : d.PathName;
            string marks = Mark(d.Active, "активный") + Mark(d.Changed, "изменён")
                + Mark(d.ReadOnly, "только чтение");
            // For example, an unnamed unsaved active part gives "  [0] <type>: без имени (не
            // сохранён) [активный]", with the type text coming from DocumentInfo.Type.
            return $"  [{i}] {d.Type}: {DocumentName(d.Name)} ({path}){marks}";
        });
        return $"Открытых документов: {all.Count}\n" + string.Join("\n", lines) + active;
    }

    /// <summary>Активирует уже открытый документ и рапортует о нём; хендлы прежнего документа сбрасываются.</summary>
    private async Task<string> Activate(int index)
    {
        (DocumentInfo doc, bool changed) =
            await _docs.ActivateAsync(index, prepare: _modeler.ResetOnSta);
        // Unsaved documents have no path, so a placeholder is shown instead.
        string path = string.IsNullOrEmpty(doc.PathName) ? "не сохранён" : doc.PathName;
        // The changed flag from ActivateAsync selects between the reset message and the
        // already-active message.
        return $"Активен [{index}] {doc.Type}: {DocumentName(doc.Name)} ({path})."
            + (changed
                ? " Хендлы прежнего документа сброшены."
                : " Он уже был активным — сессия построения не тронута.");
    }

    /// <summary>Чтение активного документа.</summary>
    private async Task<string> Active()
    {
        // A null result means KOMPAS reports no active document, and that case returns early.
        DocumentInfo? doc = await _docs.GetActiveAsync();
        if (doc is null)
            return "Нет активного документа.";

        string path = string.IsNullOrEmpty(doc.PathName) ? "не сохранён" : doc.PathName;
        // Each tri-state flag maps true, false and null to separate phrases, so an unreadable flag
        // is stated explicitly rather than shown as false.
        string flags =
            (doc.Changed switch { true => ", есть несохранённые изменения (флаг ведёт КОМПАС и "
                + "поднимает его даже при возврате активности с другого документа — работа могла "
                + "и не пропасть; document_save для уже сохранённого дёшев)", false => ", сохранён без изменений", null => ", наличие изменений прочитать не удалось" })
            + (doc.ReadOnly switch { true => ", ТОЛЬКО ЧТЕНИЕ", false => "", null => ", признак «только чтение» прочитать не удалось" });
        // The material line appears only when Material is non-null, with density formatted the
        // same way as in SetPartInfo.
        string material = doc.Material is null
            ? ""
            : FormattableString.Invariant(
                $"\nМатериал: «{doc.Material}», плотность {doc.Density:F3} г/см³.");
        return $"Активный — {doc.Type}: {DocumentName(doc.Name)} ({path}{flags}).{material}";
    }

    /// <summary>
    /// Null, empty and whitespace-only names all display as "без имени".
    /// </summary>
    private static string DocumentName(string? name) =>
        string.IsNullOrWhiteSpace(name) ? "без имени" : name;

    /// <summary>Метка флага для строки списка: флаг известен и поднят — [метка]; снят — ничего; не прочитан — явно «не прочитано».</summary>
    private static string Mark(bool? flag, string label) =>
        flag is null ? $" [{label}: не прочитано]" : flag.Value ? $" [{label}]" : "";
}
