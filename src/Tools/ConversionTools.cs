/*
 * Imports 3D models and AutoCAD drawings into KOMPAS and exports the active model to STEP or STL,
 * and each tool returns a text report. Every tool connects the session and then parses the format
 * from the argument or the file extension. After calling a conversion service, it reads back
 * facts: the model's composition, any side files the converter wrote, whether the output file on
 * disk really changed, and what appearance the target format loses. Calls that change the active
 * document or embodiment pass `_modeler.ResetOnSta`, so the handles the modeler holds can be
 * reset. Progress goes step by step to the optional progress sink.
 */
using System.ComponentModel;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Appearance;
using Kompas.Mcp.Core.Conversion;
using Kompas.Mcp.Core.Documents;
using Kompas.Mcp.Core.Embodiments;
using Kompas.Mcp.Core.Modeling;
using Kompas.Mcp.Core.Query;
using ModelContextProtocol;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>Инструменты конвертации: импорт и экспорт 3D-моделей.</summary>
[McpServerToolType]
public sealed class ConversionTools(
    KompasSession session,
    ConversionService conversion,
    DrawingImportService drawingImport,
    QueryService query,
    ModelInspectionService inspection,
    PartModeler modeler,
    EmbodimentService embodiments,
    AppearanceService appearance)
{
    /// <summary>
    /// The fields only hold the primary-constructor parameters of the same names; the tool methods
    /// use the fields, never the parameters.
    /// </summary>
    private readonly KompasSession _session = session;
    private readonly ConversionService _conversion = conversion;
    private readonly DrawingImportService _drawingImport = drawingImport;
    private readonly QueryService _query = query;
    private readonly ModelInspectionService _inspection = inspection;
    private readonly PartModeler _modeler = modeler;
    private readonly EmbodimentService _embodiments = embodiments;
    private readonly AppearanceService _appearance = appearance;

    /// <summary>
    /// Что из оформления модели формат оставит и что потеряет.
    /// </summary>
    /// <remarks>
    /// Сбой чтения оформления не валит экспорт: это предупреждение, не проверка результата — поэтому
    /// ловится любой сбой, кроме отмены.
    /// </remarks>
    private async Task<string> AppearanceLossAsync(ModelExportFormat fmt)
    {
        try
        {
            // Appearance is read fresh on each call, so inside the embodiment loop it describes
            // the embodiment that was just made current.
            return ModelExchangeText.AppearanceLoss(
                await _appearance.ReadAsync(default), fmt);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // The warning is non-empty, so callers add it to the answer like any real loss text
            // instead of dropping it.
            return "⚠ Оформление модели прочитать не удалось — что из него не попало в файл, не проверено.";
        }
    }

    /// <summary>
    /// Export only needs the text; import calls `ReadActiveModelAsync` directly because it also
    /// needs the component count.
    /// </summary>
    private async Task<string> DescribeActiveModelAsync()
        => (await ReadActiveModelAsync()).Text;

    /// <summary>
    /// Что открыто: состав, габарит и объём. <c>Components</c> — число компонентов;
    /// <c>null</c>, если состав прочитать не удалось.
    /// </summary>
    private async Task<ActiveModel> ReadActiveModelAsync()
    {
        try
        {
            // The four reads run one after another, and a failure in any of them drops the whole
            // composition into the catch below. Nothing is partly reported.
            var info = await _query.GetPartInfoAsync();
            var bodies = await _inspection.ListBodiesAsync();
            var components = await _query.ListComponentsAsync();
            var box = await _query.GetBoundingBoxAsync();
            // For example, 3 components and 5 bodies give "компонентов 3, тел 5", while a part
            // with no components and 1 body gives just "тел 1".
            var composition = components.Count > 0
                ? $"компонентов {components.Count}, тел {bodies.Count}"
                : $"тел {bodies.Count}";

            // Both pieces go through `Inv`, so 12.345 prints as "12.3" with a dot whatever the
            // host culture is. `Components` carries the raw count that the import tool's
            // missing-files note uses.
            return new ActiveModel(
                Inv($"Состав: {composition}, габарит {box.SizeX:F1}×{box.SizeY:F1}×{box.SizeZ:F1} мм")
                    + Inv($", объём {info.Volume:F1} мм³."),
                components.Count);
        }
        catch (Exception exception)
        {
            // Состава нет — так и скажем, не оборвём ответ.
            return new ActiveModel("Состав прочитать не удалось: " + exception.Message, null);
        }
    }

    /// <summary>
    /// `FormattableString.Invariant` formats every placeholder with the invariant culture, which
    /// keeps numbers in the answer independent of the server's locale.
    /// </summary>
    private static string Inv(FormattableString text) => FormattableString.Invariant(text);

    /// <summary>Что открыто: состав и число компонентов для подписи вставки; при сбое чтения —
    /// <c>null</c> (см. <see cref="ReadActiveModelAsync"/>).</summary>
    private sealed record ActiveModel(string Text, int? Components);

    /// <summary>
    /// Свежесть и не-пустота выгруженного файла — для ответа экспорта. Если метка времени и размер
    /// до записи известны и не изменились, файл считается не обновившимся.
    /// </summary>
    private static WriteCheck CheckWrite(string path, (DateTime Time, long Length)? known = null)
    {
        try
        {
            // A missing file is reported outright and is never considered fresh, whatever stamp
            // was taken before.
            var file = new FileInfo(path);
            if (!file.Exists)
            {
                return new WriteCheck(" — но файла по этому пути НЕТ", false);
            }

            // The file counts as stale only when a stamp was taken before the write and both
            // values still match. For example, a stamp (T, 2048) against a file that still has
            // time T and 2048 bytes means it was not refreshed. If there was no stamp (the file
            // was absent), any existing file passes.
            if (known is { } before && file.LastWriteTimeUtc == before.Time && file.Length == before.Length)
            {
                return new WriteCheck(" — но файл по этому пути, похоже, НЕ ОБНОВИЛСЯ (метка времени и размер прежние)", false);
            }

            // The length is shown in kilobytes with one decimal, so 1536 bytes becomes ", 1.5 КБ".
            return new WriteCheck(Inv($", {file.Length / 1024.0:F1} КБ"), true);
        }
        catch (Exception)
        {
            // Any filesystem error gives empty text and `Fresh = false`, so `MeshFacts` will not
            // try to parse the file.
            return new WriteCheck("", false);
        }
    }

    /// <summary>Проверка записанного файла: он есть, свежий и не пустой.</summary>
    private readonly record struct WriteCheck(string Text, bool Fresh);

    /// <summary>
    /// Что получилось в файле после выгрузки — по диску. Только для СВЕЖЕ записанного:
    /// чужой или не обновившийся файл разбирать нельзя.
    /// </summary>
    private static string MeshFacts(WriteCheck written, string path, ModelExportFormat format)
        => written.Fresh
            ? ModelExchangeText.MeshFacts(path, format)
            : "";

    /// <summary>Строка с переводом строки в ответ или пусто — для склейки частей.</summary>
    private static string Line(string text) => text.Length > 0 ? text + "\n" : "";

    /// <summary>Метка времени и размер файла до записи — чтобы не путать с чужим файлом.</summary>
    private static (DateTime Time, long Length)? WriteStamp(string path)
    {
        // This is taken just before a write and handed to `CheckWrite`. That lets an old file
        // already at the path be told apart from a newly written one.
        try
        {
            var file = new FileInfo(path);
            // The stamp is null when there is no file yet, which makes `CheckWrite` accept
            // whatever appears after the export.
            return file.Exists ? (file.LastWriteTimeUtc, file.Length) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    [McpServerTool(Name = "import_model", ReadOnly = false, Destructive = false, OpenWorld = false), Description(
        "Импортировать 3D-модель в новый активный документ (хендлы сессии сбрасываются). "
        + "Для .prt/.asm формат не угадывается — задайте format. Конвертер может писать файлы рядом "
        + "с исходником — ответ их перечисляет; STL/OBJ приходят сеткой, не телом — help(topic=\"model-exchange\"). .dxf/.dwg — import_drawing.")]
    public async Task<string> ImportModel(
        [Description("Полный путь к файлу")] string path,
        [Description("auto (по расширению) | step | iges | sat | xt | stl | c3d | jt | obj | nx | creo | sw | inventor | catia | solidedge | 3dxml")] string format = "auto",
        [Description("assembly | part")] string type = "assembly",
        [Description("Записать компоненты сборки отдельными .m3d рядом с исходником")] bool createComponentFiles = false,
        IProgress<ProgressNotificationValue>? progress = null)
    {
        // The session must be connected before any format parsing result is used against the
        // application.
        await _session.ConnectAsync();
        var fmt = ModelImportFormats.Parse(format, path);
        var kind = DocumentTypes.Parse(type);
        // The watch is taken before conversion so that files the converter later drops next to the
        // source can be detected, whether the import succeeds or fails.
        var watch = SideFileWatch.Take(path);
        // Составной ход: конвертация и чтение состава (Total=2).
        progress?.Report(new ProgressNotificationValue { Progress = 0, Total = 2, Message = $"Конвертация {Path.GetFileName(path)}" });
        bool canClose;
        try
        {
            // `canClose` comes from the conversion service and only feeds the component-switch
            // note in the answer.
            canClose = await _conversion.ImportModelAsync(path, fmt, kind, createComponentFiles, _modeler.ResetOnSta);
        }
        catch (Exception failure)
        {
            // On failure, side files the converter already wrote are still reported.
            var sideFiles = watch.Detect().Describe();
            if (sideFiles.Length == 0)
            {
                // With no side files, the bare `throw;` rethrows the original exception with its
                // stack unchanged.
                throw;
            }

            // With side files, the original message is kept and the list is appended, and the
            // original stays as the inner exception.
            throw new InvalidOperationException(failure.Message + "\n" + sideFiles, failure);
        }

        progress?.Report(new ProgressNotificationValue { Progress = 1, Total = 2, Message = "Чтение модели" });
        // Detection runs again after success, since the failure-path result is not kept.
        var side = watch.Detect();
        // The composition is read after import so it describes the new active document. Its
        // component count lets `MissingComponentFiles` compare it against the detected side files.
        var content = await ReadActiveModelAsync();
        progress?.Report(new ProgressNotificationValue { Progress = 2, Total = 2 });
        // Each optional note goes through `Line`, so empty notes leave no blank lines. The
        // composition text always ends the answer.
        return $"{ModelImportFormats.Describe(fmt)} импортирован в документ типа {kind}: {path}\n" +
               $"{Line(ModelExchangeText.ComponentSwitchNote(canClose, createComponentFiles, side))}" +
               $"{Line(side.Describe())}" +
               $"{Line(ModelExchangeText.MissingComponentFiles(createComponentFiles, side, content.Components))}" +
               $"{Line(ModelExchangeText.MeshImportNote(fmt, path))}" +
               $"{content.Text}";
    }

    [McpServerTool(Name = "import_drawing", ReadOnly = false, Destructive = false, OpenWorld = false), Description(
        "Импортировать плоский чертёж AutoCAD (.dxf/.dwg) во фрагмент или чертёж КОМПАС. Ответ — "
        + "состав по типам объектов и габарит результата; пустой результат считается отказом (самодельный "
        + "DXF движок ODA молча отвергает) — help(topic=\"model-exchange\").")]
    public async Task<string> ImportDrawing(
        [Description("Полный путь к .dxf/.dwg")] string path,
        [Description("auto (по расширению) | dxf | dwg")] string format = "auto",
        [Description("Файл результата: .frw (фрагмент) | .cdw (чертёж); пусто — рядом с исходником")] string? outputPath = null,
        [Description("Тип результата без outputPath: fragment | drawing")] string target = "fragment",
        [Description("true — оставить открытым и активным; false — закрыть, активный не трогать")] bool open = true,
        IProgress<ProgressNotificationValue>? progress = null)
    {
        // Format parsing accepts "auto", which falls back on the extension of `path`.
        await _session.ConnectAsync();
        var fmt = DrawingExchangeFormats.Parse(format, path);
        var resultType = DocumentTypes.Parse(target);
        progress?.Report(new ProgressNotificationValue { Progress = 0, Total = 1, Message = $"Конвертация {Path.GetFileName(path)}" });
        // `outputPath` may be null, and the service then picks where to save. `open` asks whether
        // the result should stay open.
        var imported = await _drawingImport.ImportAsync(path, fmt, outputPath, resultType, open, _modeler.ResetOnSta);
        progress?.Report(new ProgressNotificationValue { Progress = 1, Total = 1 });
        // Three outcomes are possible: open as asked, closed as asked, or still open although
        // `open` was false. The last one means closing failed and the next tool call would act on
        // this document, hence the warning.
        var focus = imported.Opened
            ? (open ? "Документ открыт и активен."
                : "ВНИМАНИЕ: закрыть документ не удалось — он открыт и АКТИВЕН, хотя просили open=false. "
                  + "Следующая операция уйдёт в него: закройте его (document_close) или учтите это.")
            : "Документ закрыт, активный не тронут.";
        return $"{DrawingExchangeFormats.Describe(imported.Format)} импортирован: {imported.SavedPath}. {focus}\n{imported.Content.Describe()}";
    }

    [McpServerTool(Name = "export_model", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false), Description(
        "Экспортировать активную деталь/сборку: STEP (точная геометрия) или STL (сетка для слайсера). "
        + "Ответ — размер файла и состав; у STL — байты и число треугольников, у STEP — цвета, легшие в "
        + "файл, и что из оформления в формат не попало (у STEP — текстуры, вырезы; у STL — всё) "
        + "(help(topic=\"model-exchange\")). Без embodiment пишется текущее исполнение.")]
    public async Task<string> ExportModel(
        [Description("Полный путь к выходному файлу (.step/.stp/.stl)")] string path,
        [Description("auto (по расширению) | step | ap203 | ap214 | ap242 | stl")] string format = "auto",
        [Description("Двоичный STL (иначе текстовый); на STEP не влияет")] bool binary = true,
        [Description("Исполнение: обозначение/индекс | all (каждое в свой файл с суффиксом); выгруженное становится текущим, и если оно не было текущим — хендлы сбрасываются")] string? embodiment = null,
        IProgress<ProgressNotificationValue>? progress = null)
    {
        await _session.ConnectAsync();
        var fmt = ModelExportFormats.Parse(format, path);
        // Any non-blank embodiment switches to the per-embodiment export, and surrounding spaces
        // are trimmed before matching.
        if (!string.IsNullOrWhiteSpace(embodiment))
        {
            return await ExportEmbodimentsAsync(path, fmt, binary, embodiment.Trim(), progress);
        }

        // Composition and appearance loss are read before writing, so they describe exactly the
        // model being exported.
        var content = await DescribeActiveModelAsync();
        var loss = await AppearanceLossAsync(fmt);
        // The stamp must be taken before the export call, or `CheckWrite` could not tell a
        // rewritten file from an untouched one.
        var before = WriteStamp(path);
        await _conversion.ExportModelAsync(path, fmt, binary);
        var written = CheckWrite(path, before);
        // The binary/text suffix appears only for mesh formats, since `binary` has no effect on
        // STEP.
        return $"Экспортировано в {ModelExportFormats.Describe(fmt)}{(ModelExportFormats.IsMesh(fmt) ? (binary ? ", двоичный" : ", текстовый") : "")}: {path}{written.Text}{MeshFacts(written, path, fmt)}\n{Line(loss)}" +
               $"{content}";
    }

    /// <summary>
    /// Экспорт исполнений модели: одного выбранного или каждого ('all') в свой файл с суффиксом.
    /// Каждое выгружаемое исполнение становится текущим, сессия построения сбрасывается, если оно не было текущим, —
    /// в ответе об этом сказано, чтобы следующий шаг не стрелял в уже недействительные хендлы.
    /// </summary>
    private async Task<string> ExportEmbodimentsAsync(
        string path, ModelExportFormat fmt, bool binary, string embodiment, IProgress<ProgressNotificationValue>? progress)
    {
        // Listing comes first so that an unknown name or index fails before any embodiment is
        // switched or any file is written.
        var all = await _embodiments.ListAsync();
        if (all.Count == 0)
        {
            throw new InvalidOperationException(
                "У активной модели нет исполнений — вызовите export_model без embodiment.");
        }

        // "all" is matched case-insensitively. Anything else resolves to exactly one embodiment,
        // which is written to `path` unchanged.
        IReadOnlyList<EmbodimentInfo> targets = string.Equals(embodiment, "all", StringComparison.OrdinalIgnoreCase)
            ? all
            : [EmbodimentTarget.Resolve(all, embodiment)];

        // The mesh suffix is computed once because format and `binary` are the same for every
        // embodiment.
        var mesh = ModelExportFormats.IsMesh(fmt) ? (binary ? ", двоичный" : ", текстовый") : "";
        var lines = new List<string>();
        // This one set is passed to every `ForEmbodiment` call in this export, so each file name
        // choice can see the ones made before it.
        var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var loss = new List<string>();
        // `step` counts reports from 0 to Count−1, and the final report after the loop sends
        // Count.
        var step = 0;
        // `reset` is sticky: if any single switch was not already current, the answer warns that
        // handles are invalid, even if later switches were no-ops.
        var reset = false;
        foreach (var info in targets)
        {
            // Смена текущего исполнения переоткрывает модель: без STA-резета хендлы сессии остались
            // бы от предыдущего.
            reset |= !(await _embodiments.SetCurrentAsync(info.Index, _modeler.ResetOnSta)).AlreadyCurrent;
            // При 'all' каждое исполнение пишется в свой файл с суффиксом, а не поверх одного и того же.
            var target = string.Equals(embodiment, "all", StringComparison.OrdinalIgnoreCase)
                ? EmbodimentFileName.ForEmbodiment(path, info, taken)
                : path;
            progress?.Report(new ProgressNotificationValue
            {
                Progress = step++,
                Total = targets.Count,
                Message = $"{EmbodimentTarget.Label(info)} → {Path.GetFileName(target)}",
            });

            // Потеря оформления — у каждого выгружаемого исполнения своя.
            var lost = await AppearanceLossAsync(fmt);
            // Only embodiments that actually lose something get a line, each prefixed with its
            // label.
            if (!string.IsNullOrEmpty(lost))
            {
                loss.Add($"{EmbodimentTarget.Label(info)}: {lost}");
            }

            // Each target gets its own stamp, so with "all" every file's freshness is judged on
            // its own.
            var before = WriteStamp(target);
            await _conversion.ExportModelAsync(target, fmt, binary);
            var written = CheckWrite(target, before);
            // One bullet per embodiment gives the label, the file, its size or a warning, and the
            // mesh facts for freshly written files.
            lines.Add($"• {EmbodimentTarget.Label(info)} → {target}{written.Text}{MeshFacts(written, target, fmt)}");
        }

        // Финальный отчёт о прогрессе: все исполнения выгружены.
        progress?.Report(new ProgressNotificationValue { Progress = targets.Count, Total = targets.Count });
        // Each iteration made its embodiment current, so the last target is the one left current
        // after the loop.
        var last = targets[^1];
        // Loss lines follow the bullets, each on its own line, and the closing sentence names the
        // current embodiment and whether handles were reset.
        return $"Экспортировано в {ModelExportFormats.Describe(fmt)}{mesh}, исполнений: {targets.Count}\n" +
               $"{string.Join("\n", lines)}" +
               $"{string.Concat(loss.Select(l => "\n" + l))}" +
               $"\nТекущим осталось {EmbodimentTarget.Label(last)}{(reset ? "; сессия построения сброшена (хендлы sk_…/op_… недействительны)" : "")}.";
    }
}
