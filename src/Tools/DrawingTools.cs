/*
 * Exposes drawing operations as MCP tools. Each public method normalizes and checks its string and
 * optional arguments, awaits ConnectAsync on the shared KompasSession, then calls DrawingService.
 * The one exception is the objects section of describe_drawing, which calls Drawing2dService. The
 * returned result record is turned into a Russian reply string, and several replies report values
 * read back from the document rather than the inputs. Checks that need no connection (kind,
 * target, required coordinates, sheet aliases) run before ConnectAsync. Every service call is
 * passed CancellationToken.None, so a started operation is not cancelled from here.
 */
using System.ComponentModel;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Drawings;
using Kompas.Mcp.Core.Vision;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>Инструменты КОМПАС-ГРАФИК: активный чертёж (.cdw) или фрагмент (.frw), созданные здесь или открытые в КОМПАСе.</summary>
[McpServerToolType]
public sealed class DrawingTools
{
    /// <summary>
    /// Shared by every tool. Each tool awaits ConnectAsync on it before its first service call, so
    /// no tool relies on an earlier call having connected.
    /// </summary>
    private readonly KompasSession _session;
    /// <summary>
    /// Performs every write and most reads on the active document. Only the objects listing in
    /// DescribeDrawing goes to the other service.
    /// </summary>
    private readonly DrawingService _drawing;
    /// <summary>
    /// Used by DescribeDrawing alone, for the objects section.
    /// </summary>
    private readonly Drawing2dService _drawing2d;

    /// <summary>
    /// Stores the three injected collaborators as given, with no null checks. A missing service
    /// would only show up when a tool first uses it.
    /// </summary>
    public DrawingTools(KompasSession session, DrawingService drawing, Drawing2dService drawing2d)
    {
        _session = session;
        _drawing = drawing;
        _drawing2d = drawing2d;
    }

    // ──────────── Создание ассоциативных видов ────────────

    /// <summary>Описание параметра viewNumber: -1 — главный вид, 0 — системный (лист), иначе номер вида — единое для всех инструментов чертежа.</summary>
    private const string ViewNumberHelp =
        "Вид: -1 = главный; 0 = системный, т.е. координаты ЛИСТА (не первый вид); иначе номер вида";

    /// <summary>
    /// Appended to the drawing_add_dimension description. It pairs with TextTail, which adds a
    /// warning to the reply when a tolerance was requested but nothing was read back.
    /// </summary>
    private const string DimensionTextHelp =
        "Пустой read-back допуска в ответе = допуск не лёг — help(topic=\"drawing-dimension-text\").";

    /// <summary>
    /// Used twice: in the drawing_fill_title_block description, and appended to that tool's reply
    /// whenever at least one column refused its value.
    /// </summary>
    private const string NameColumnWarning =
        "Графы наименование (1), материал (3), масса (5), масштаб (6) ведёт модель, графа 2 на дополнительном листе не пишется: " +
        "запись проходит без ошибки, непринятые графы названы по read-back — help(topic=\"drawing-title-block\").";

    /// <summary>
    /// Text for the objectIndex parameter. -1 matches that parameter's default. When the address
    /// parses, RequireDimensionInputs stops demanding radius.
    /// </summary>
    private const string ObjectAddressHelp =
        "Ø/R: индекс объекта внутри типа objectKind на виде (из describe_drawing); -1 = не задан. " +
        "Задан — associate включается сам, (xc,yc,radius) не нужны; только так выбирается дуга разрезанной окружности";

    /// <summary>
    /// There are two paths. A non-null empty views array adds one view through AddViewAsync and
    /// returns that view's description. Null or a non-empty array goes through
    /// ViewProjections.ParseList and CreateStandardViewsAsync to build a whole set.
    /// </summary>
    [McpServerTool(Name = "drawing_create_standard_views", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Создать на активном чертеже ассоциативные виды сохранённой модели. " +
        "Главный вид создаётся ВСЕГДА и входит в набор сам: views=[\"top\"] даст два вида. Повторный вызов добавит ещё набор. " +
        "views=[] — ОДИН вид в ориентации mainOrientation без проекционной связи (донести недостающую проекцию к готовому чертежу), " +
        "ответ — паспорт вида; help(topic=\"drawing-views\"). Возвращает номера видов (viewNumber).")]
    public async Task<string> CreateStandardViews(
        [Description("Путь к сохранённой модели (.m3d/.a3d)")] string partFilePath,
        [Description("Масштаб (1.0 = 1:1)")] double scale = 1.0,
        [Description("X главного вида на листе, мм")] double x = 100.0,
        [Description("Y главного вида на листе, мм")] double y = 150.0,
        [Description("Проекции относительно главного: front|back|top|bottom|left|right|iso; [] — один вид mainOrientation; не задан — front,top,left")]
        string[]? views = null,
        [Description("Какую сторону модели показывает главный вид: front|back|top|bottom|left|right|iso")]
        string mainOrientation = "front",
        [Description("Невидимые линии")] bool hiddenLines = false)
    {
        // Connection comes first here, because none of the inputs are checked locally before the
        // service calls.
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);

        // Один вид (views=[]): дотянуть недостающую проекцию в готовый чертёж, не строя весь набор
        if (views is { Length: 0 })
        {
            // Reached only for a non-null, zero-length array. The default null does not match the
            // property pattern and falls through to the full set. Direction comes from
            // mainOrientation alone, and the reply appends the view's own Describe() text.
            var viewInfo = await _drawing.AddViewAsync(
                partFilePath, mainOrientation, x, y, scale, hiddenLines, CancellationToken.None);
            return $"Добавлен вид {viewInfo.Number} (ориентация {mainOrientation}).\n{viewInfo.Describe()}";
        }

        // Null views is passed to ParseList unchanged, so the default set is decided there rather
        // than in this method.
        var projections = ViewProjections.ParseList(views);
        var result = await _drawing.CreateStandardViewsAsync(
            partFilePath, scale, x, y, projections, mainOrientation, hiddenLines, CancellationToken.None);
        // View numbers come from the service result, not from the requested list. The main view is
        // created in addition to the projections, so the list is longer than projections.
        var numbers = string.Join(", ", result.ViewNumbers);
        // Names echo the parsed projections in lowercase ToString form, so their spelling can
        // differ from the raw strings the caller sent.
        var projNames = string.Join(", ", projections.Select(p => p.ToString().ToLowerInvariant()));
        // There are three outcomes. Nothing is added when hidden lines were not requested. A
        // confirmation is added when they were applied. A warning is added when
        // HiddenLinesRequested is true but HiddenLinesApplied is false.
        var hiddenNote = !result.HiddenLinesRequested ? ""
            : result.HiddenLinesApplied ? " Невидимые линии включены."
            : " ВНИМАНИЕ: невидимые линии включить НЕ удалось (у вида нет переключателя).";

        // Created counts only the views made by this call, while Total counts every view now on
        // the drawing. The two differ when the drawing already had views, for example after a
        // repeated call.
        return $"Создано {result.Created} вида ({projNames}), главный вид — ориентация {mainOrientation}, " +
               $"масштаб {scale} (всего видов на чертеже: {result.Total}). " +
               $"Номера созданных видов: {numbers} (для простановки — параметр viewNumber).{hiddenNote}";
    }

    // ──────────── Заполнение штампа ────────────

    [McpServerTool(Name = "drawing_fill_title_block", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description("Заполнить графы основной надписи: только переданные поля (хотя бы одно), текст графы перезаписывается. " +
        NameColumnWarning)]
    public async Task<string> FillTitleBlock(
        [Description("Обозначение документа (графа 2)")] string? designation = null,
        [Description("Наименование изделия (графа 1)")] string? name = null,
        [Description("Материал (графа 3)")] string? material = null,
        [Description("Масса, строкой (графа 5)")] string? mass = null,
        [Description("Масштаб, напр. \"1:1\" (графа 6)")] string? scale = null,
        [Description("Текст графы 7 (номер листа в штампе), НЕ выбор листа — лист выбирает sheet")] string? sheetNumber = null,
        [Description("Число листов (графа 8)")] string? sheetsTotal = null,
        [Description("Организация (графа 9)")] string? company = null,
        [Description("Литера (графа 40)")] string? letter = null,
        [Description("Разработал (графа 110)")] string? developer = null,
        [Description("Проверил (графа 111)")] string? checker = null,
        [Description("Нормоконтроль (графа 114)")] string? inspector = null,
        [Description("Утвердил (графа 115)")] string? approver = null,
        [Description("Номер листа (1 = первый)")] int sheet = 1)
    {
        // Connects before checking that any column was given, so a call with no fields connects
        // and then fails.
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);

        // Pairs each argument with its stamp column, and StampFields.Collect builds the values to
        // write from these pairs. The sheet parameter is not among them: it selects the sheet,
        // while sheetNumber is only the text written into column 7.
        var values = StampFields.Collect(new (StampField, string?)[]
        {
            (StampField.Designation, designation), (StampField.Name, name), (StampField.Material, material),
            (StampField.Mass, mass), (StampField.Scale, scale), (StampField.SheetNumber, sheetNumber),
            (StampField.SheetsTotal, sheetsTotal), (StampField.Company, company), (StampField.Letter, letter),
            (StampField.Developer, developer), (StampField.Checker, checker), (StampField.Inspector, inspector),
            (StampField.Approver, approver),
        });
        // The check is on the output of Collect rather than on the raw arguments, so whatever
        // Collect drops counts as not given.
        if (values.Count == 0)
            throw new ArgumentException("Укажите хотя бы одну графу основной надписи.");

        // Each write result carries the column id, the requested text, the text read back as
        // Actual, and an Accepted flag. The reply below is built from these read-backs, not from
        // the arguments.
        var writes = await _drawing.FillStampAsync(values, sheet, CancellationToken.None);
        // Accepted and refused split the writes, so applied plus refused.Count always equals
        // writes.Count.
        var applied = writes.Count(w => w.Accepted);
        var refused = writes.Where(w => !w.Accepted).ToList();
        // When every write was accepted, the reply is the short one and omits the warning.
        if (refused.Count == 0)
            return $"Заполнено граф основной надписи: {applied} (лист {sheet}); все прочитаны обратно без расхождений.";

        // Each refusal shows the requested text against the read-back, and ПУСТО marks an empty
        // read-back. For example, column 1 requested as «Вал» but read back empty becomes «графа 1
        // — просили «Вал», в штампе ПУСТО».
        var refusedDesc = string.Join("; ", refused.Select(w => $"графа {w.ColumnId} — просили «{w.Requested}», в штампе {(w.Actual.Length == 0 ? "ПУСТО" : "«" + w.Actual + "»")}"));
        // The total here is writes.Count, the number of write results returned. The column warning
        // is repeated after the refusal list.
        return $"Заполнено граф основной надписи: {applied} из {writes.Count} (лист {sheet}). " +
               $"НЕ ПРИНЯЛИ значение: {refusedDesc}. {NameColumnWarning}";
    }

    // ──────────── Простановка размеров ────────────

    /// <summary>Хвост сообщения о простановке; для диаметра/радиуса без привязки текст помечен как свободный, не как факт.</summary>
    private static string AssociationTail(DrawingDimensionResult result, string freeNote) =>
        result.Associated
            ? $" (ассоциативно — значение из геометрии вида, привязка к {result.BaseObjectAddress})"
            : freeNote;

    /// <summary>Значение обязательного параметра; без него — ошибка с именем параметра и kind.</summary>
    private static double Need(double? value, string name, string kind) =>
        value ?? throw new ArgumentException($"kind={kind}: не задан параметр {name}.");

    /// <summary>Проверяет: линейный размер требует точек выносных и размерной линии, угловой — вершины и трёх точек;
    /// Ø/R требует radius, если не задан адрес objectKind+objectIndex.</summary>
    public static void RequireDimensionInputs(
        string kind,
        double? x1, double? y1, double? x2, double? y2, double? x3, double? y3,
        double? xc, double? yc, double? radius,
        string objectKind, int objectIndex)
    {
        // Builds the (name, value) pairs that kind requires and keeps the names whose value is
        // null. Any kind other than linear or angular falls into the circular branches. There, a
        // parseable objectKind and objectIndex address needs nothing more, and otherwise radius is
        // needed. For example, kind=linear with only x3 and y3 null yields x3, y3.
        var missing = (kind switch
        {
            "linear" => new[] { ("x1", x1), ("y1", y1), ("x2", x2), ("y2", y2), ("x3", x3), ("y3", y3) },
            "angular" => new[] { ("xc", xc), ("yc", yc), ("x1", x1), ("y1", y1), ("x2", x2), ("y2", y2), ("x3", x3), ("y3", y3) },
            _ when CircularObjectMatch.ParseAddressInput(objectKind, objectIndex) is not null
                => Array.Empty<(string, double?)>(),
            _ => new[] { ("radius", radius) },
        }).Where(p => p.Item2 is null).Select(p => p.Item1).ToList();
        // All missing names are reported in one exception, for example "kind=angular: не заданы
        // параметры xc, yc", instead of failing on the first one.
        if (missing.Count > 0)
            throw new ArgumentException($"kind={kind}: не заданы параметры {string.Join(", ", missing)}.");
    }

    /// <summary>
    /// Checks kind and the required inputs before connecting, parses the text options, then
    /// dispatches to one of four service calls. Each reply reports the value the service measured,
    /// plus the notes that TextTail reads back.
    /// </summary>
    [McpServerTool(Name = "drawing_add_dimension", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Поставить размер; точки — в локальной СК вида, мм. " +
        "kind: linear — (x1,y1)–(x2,y2), линия через (x3,y3); angular — вершина (xc,yc), стороны через (x1,y1),(x2,y2), дуга через (x3,y3); " +
        "diametral (Ø) / radial (R) — окружность (xc,yc)+radius либо адрес objectKind+objectIndex. " +
        "ЛОВУШКА: linear и angular с геометрией не связаны, правка модели их не обновит; Ø/R ассоциативны при associate=true " +
        "или адресе — help(topic=\"drawing-dimensions\"). " +
        DimensionTextHelp)]
    public async Task<string> AddDimension(
        [Description("linear | angular | diametral | radial")] string kind,
        [Description("X точки 1 (linear: выносная; angular: на стороне 1)")] double? x1 = null,
        [Description("Y точки 1")] double? y1 = null,
        [Description("X точки 2 (linear: выносная; angular: на стороне 2)")] double? x2 = null,
        [Description("Y точки 2")] double? y2 = null,
        [Description("X размерной линии / дуги (linear, angular)")] double? x3 = null,
        [Description("Y размерной линии / дуги")] double? y3 = null,
        [Description("X вершины угла или центра окружности")] double? xc = null,
        [Description("Y центра")] double? yc = null,
        [Description("Радиус окружности, мм (Ø/R без адреса)")] double? radius = null,
        [Description("linear: horizontal | vertical | parallel")] string orientation = "horizontal",
        [Description("angular: min | max | more (рефлексный)")] string angleType = "min",
        [Description("Ø/R: true — привязать к окружности/дуге вида; false — значение из radius")] bool associate = false,
        [Description("Ø/R: circle | arc (вместе с objectIndex)")] string objectKind = "",
        [Description(ObjectAddressHelp)]
        int objectIndex = -1,
        [Description(ViewNumberHelp)] int viewNumber = -1,
        [Description("Допуск: \"H9\" | \"±0.1\" | \"+0.2/-0.1\" (угол — градусы)")] string tolerance = "",
        [Description("Текст перед номиналом")] string prefix = "",
        [Description("Текст после номинала")] string suffix = "",
        [Description("Замена текста номинала (выключает авто-измерение)")] string textOverride = "")
    {
        // Null becomes empty, and case and surrounding spaces are ignored, so " Linear " is
        // accepted. From here on the normalized k is used, while kind itself appears only in error
        // text.
        var k = (kind ?? "").Trim().ToLowerInvariant();
        // Guards what follows. Without this check, an unknown kind would pass
        // RequireDimensionInputs through its circular branch and then land in the default case of
        // the switch below.
        if (k is not ("linear" or "angular" or "diametral" or "radial"))
            throw new ArgumentException($"Неизвестный kind '{kind}'. Допустимо: linear | angular | diametral | radial.");
        // Runs before connecting, so incomplete input fails without touching the session.
        RequireDimensionInputs(k, x1, y1, x2, y2, x3, y3, xc, yc, radius, objectKind, objectIndex);

        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        // Tolerance, prefix, suffix and text override are combined into one options object. It
        // goes to whichever service call runs and then to TextTail, which compares the requested
        // tolerance with the read-back.
        var text = DimensionTextOptions.Parse(tolerance, prefix, suffix, textOverride);

        switch (k)
        {
            case "linear":
            {
                // Only the linear case parses orientation, so an invalid orientation string is
                // ignored for the other kinds.
                var orient = DimensionOrientations.Parse(orientation);
                // The Need calls recheck values that RequireDimensionInputs has already verified,
                // and unwrap the nullables to plain doubles for the service.
                var r = await _drawing.AddLinearDimensionAsync(
                    viewNumber, Need(x1, nameof(x1), k), Need(y1, nameof(y1), k), Need(x2, nameof(x2), k),
                    Need(y2, nameof(y2), k), Need(x3, nameof(x3), k), Need(y3, nameof(y3), k), orient, text, CancellationToken.None);
                // The value printed is the measured size from the result, with up to three
                // decimals: 12.5 prints as 12.5 and 12.34567 as 12.346. The orientation shown is
                // the raw argument.
                return $"Линейный размер ({orientation}) поставлен на виде {r.ViewNumber}, значение {r.Value:0.###} мм.{TextTail(text, r)}";
            }
            case "angular":
            {
                // angleType is parsed only here, so it is ignored for every other kind.
                var type = AngleDimensionTypes.Parse(angleType);
                // The vertex (xc, yc) comes first, followed by the point on side 1, the point on
                // side 2, and the arc point.
                var r = await _drawing.AddAngularDimensionAsync(
                    viewNumber, Need(xc, nameof(xc), k), Need(yc, nameof(yc), k), Need(x1, nameof(x1), k), Need(y1, nameof(y1), k), Need(x2, nameof(x2), k),
                    Need(y2, nameof(y2), k), Need(x3, nameof(x3), k), Need(y3, nameof(y3), k), type, text, CancellationToken.None);
                // The measured angle is reported in degrees, with the same three-decimal format
                // and read-back tail as the linear case.
                return $"Угловой размер поставлен на виде {r.ViewNumber}, {r.Value:0.###}°.{TextTail(text, r)}";
            }
            default:
            {
                // Parsed again here because RequireDimensionInputs only tested it for null. A
                // non-null address goes to the service together with the coordinates.
                var address = CircularObjectMatch.ParseAddressInput(objectKind, objectIndex);
                // RequireDimensionInputs never demands xc or yc for Ø/R, so a missing centre
                // becomes 0,0 before the call.
                var cx = xc ?? 0.0;
                var cy = yc ?? 0.0;
                // Without an address, radius is required. With a parsed address, a missing radius
                // becomes 0, so passing the address alone is enough.
                var radiusValue = address is null ? Need(radius, nameof(radius), k) : radius ?? 0.0;
                // Only diametral and radial can reach this default case, because kind was checked
                // against the four names above.
                var diametral = k == "diametral";
                var r = diametral
                    ? await _drawing.AddDiametralDimensionAsync(viewNumber, cx, cy, radiusValue, associate, text, address, CancellationToken.None)
                    : await _drawing.AddRadialDimensionAsync(viewNumber, cx, cy, radiusValue, associate, text, address, CancellationToken.None);
                // When the result is not associated, the reply marks the size as free. This keeps
                // a value derived from the passed radius from reading as a measurement of the
                // view's geometry.
                var tail = AssociationTail(r, " (СВОБОДНЫЙ размер: значение вычислено из переданного radius и с геометрией не связано)");
                // Both replies have the same shape. Only the Ø or R sign and the word in front
                // differ.
                return diametral
                    ? $"Диаметральный размер поставлен на виде {r.ViewNumber}, Ø{r.Value:0.###} мм{tail}.{TextTail(text, r)}"
                    : $"Радиальный размер поставлен на виде {r.ViewNumber}, R{r.Value:0.###} мм{tail}.{TextTail(text, r)}";
            }
        }
    }

    /// <summary>
    /// The tail is built from the result, not the inputs. It holds the applied text note, then
    /// either the tolerance read back or a warning. For example, tolerance "H9" with an empty
    /// ToleranceReadBack adds the warning, while no tolerance and no note give an empty string.
    /// </summary>
    private static string TextTail(DimensionTextOptions options, DrawingDimensionResult r)
    {
        // Что с допуском и текстом на самом деле — из чтения обратно, а не из переданных параметров.
        var notes = new List<string>();
        if (r.TextNote.Length > 0) notes.Add("применено: " + r.TextNote);
        if (r.ToleranceReadBack.Length > 0) notes.Add("прочитано обратно: " + r.ToleranceReadBack);
        else if (options.Tolerance.Kind != ToleranceKind.None) notes.Add("ВНИМАНИЕ: допуска в размере нет (read-back пуст)");
        // Notes are joined with semicolons, with a leading space and a closing period, so callers
        // can append the tail right after their own sentence.
        return notes.Count == 0 ? "" : " " + string.Join("; ", notes) + ".";
    }

    // ──────────── Шероховатость, надпись, ТТ ────────────

    /// <summary>Хвост сообщения с точкой размещения обозначения.</summary>
    private static string PlacedAt(DrawingAnnotationResult r) =>
        $" в ({r.Placement.X:0.###}, {r.Placement.Y:0.###})";

    /// <summary>
    /// There are two targets. surface places a sign at a point on a view, while unspecified sets
    /// the sheet's single common sign. Both the combination check and signType parsing happen
    /// before connecting.
    /// </summary>
    [McpServerTool(Name = "drawing_add_rough", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Знак шероховатости. " +
        "target=surface — в (x,y), локальная СК вида, мм (угол листа — viewNumber=0); точка читается обратно, расхождение — отказ. " +
        "target=unspecified — общий знак неуказанной шероховатости в правом верхнем углу листа: один на документ, перезаписывается, место выбирает КОМПАС (без x, y, angle, viewNumber). " +
        "help(topic=\"drawing-annotations\").")]
    public async Task<string> AddRough(
        [Description("X знака, мм (surface)")] double? x = null,
        [Description("Y знака, мм (surface)")] double? y = null,
        [Description("Параметр, напр. \"Ra 1.6\" (пусто — без значения)")] string value = "",
        [Description("delete (со снятием слоя) | without | none")] string signType = "delete",
        [Description("Наклон оси знака, ° (surface)")] double angle = 0,
        [Description(ViewNumberHelp + " (surface)")] int viewNumber = -1,
        [Description("surface — на поверхности | unspecified — общий знак листа")] string target = "surface",
        [Description("Добавить «(√)» — «остальные по указанным» (unspecified; умолчание — да)")] bool? addSign = null)
    {
        // Validates the combination of parameters and learns which target was chosen, in one call.
        var unspecified = RequireRoughInputs(target, x, y, angle, viewNumber, addSign);
        // Parsed for both targets, so an invalid signType fails even when setting the common sign.
        var type = RoughSignTypes.Parse(signType);
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        // For the common sign, the service's own reply string is returned unchanged. An omitted
        // addSign becomes true, matching the parameter's stated default.
        if (unspecified)
            return await _drawing.SetUnspecifiedRoughAsync(value, type, addSign ?? true, CancellationToken.None);

        // x and y are non-null here, because RequireRoughInputs throws for surface when either one
        // is missing.
        var r = await _drawing.AddRoughAsync(viewNumber, x!.Value, y!.Value, value, type, angle, CancellationToken.None);
        // A null or empty value from the result is shown as "(без значения)" in the reply.
        var v = string.IsNullOrEmpty(r.Value) ? "(без значения)" : r.Value;
        return $"Знак шероховатости поставлен на виде {r.ViewNumber}{PlacedAt(r)}: {v}.";
    }

    /// <summary>Проверяет сочетания параметров знака: addSign — только у общего знака, точка x/y — только у знака на поверхности;
    /// возвращает true, если ставится общий знак.</summary>
    public static bool RequireRoughInputs(string target, double? x, double? y, double angle, int viewNumber, bool? addSign)
    {
        // Null becomes empty and falls into the default case. Case and surrounding spaces are
        // ignored.
        switch ((target ?? "").Trim().ToLowerInvariant())
        {
            case "surface":
            {
                // Collects the names of missing coordinates. For example, only x given yields "y",
                // and neither given yields "x, y".
                var missing = string.Join(", ", new (string, double?)[] { (nameof(x), x), (nameof(y), y) }
                    .Where(p => p.Item2 is null).Select(p => p.Item1));
                if (missing.Length > 0)
                    throw new ArgumentException($"target=surface: не заданы {missing} — точка знака на виде.");
                // Any addSign value is rejected for surface, false included, because only null
                // means the parameter was not given.
                if (addSign is not null)
                    throw new ArgumentException("target=surface не принимает addSign: «(√)» бывает только у общего знака (unspecified).");
                return false;
            }
            case "unspecified":
            {
                // Место общего знака выбирает КОМПАС: заданные x/y/angle/viewNumber отвергаются, а не игнорируются молча.
                var rejected = new List<string>();
                // Each parameter is compared with its default: null for x and y, 0 for angle, -1
                // for viewNumber. An explicit angle=0 or viewNumber=-1 therefore cannot be told
                // apart from an omitted one, and is accepted.
                if (x is not null) rejected.Add(nameof(x));
                if (y is not null) rejected.Add(nameof(y));
                if (angle != 0) rejected.Add(nameof(angle));
                if (viewNumber != -1) rejected.Add(nameof(viewNumber));
                // Every offending parameter is named in one error, for example "x, angle".
                if (rejected.Count > 0)
                    throw new ArgumentException($"target=unspecified не принимает {string.Join(", ", rejected)}: место общего знака выбирает КОМПАС.");
                return true;
            }
            default:
                throw new ArgumentException($"Неизвестный target '{target}'. Допустимо: surface | unspecified.");
        }
    }

    /// <summary>
    /// Connects and delegates. The reply reports the placement and view number that the service
    /// returned, so the caller can compare them with x and y.
    /// </summary>
    [McpServerTool(Name = "drawing_add_text", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Поставить надпись стилем по умолчанию в (x,y) — локальная СК вида, мм.")]
    public async Task<string> AddText(
        [Description("X привязки, мм")] double x,
        [Description("Y привязки, мм")] double y,
        [Description("Текст (\\n — новая строка)")] string text = "",
        [Description("Наклон, °")] double angle = 0,
        [Description(ViewNumberHelp)] int viewNumber = -1)
    {
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        var r = await _drawing.AddTextAsync(viewNumber, x, y, text, angle, CancellationToken.None);
        return $"Надпись поставлена на виде {r.ViewNumber}{PlacedAt(r)}.";
    }

    /// <summary>
    /// The block is replaced as a whole by text and then read back. Idempotent fits here, since the
    /// same text produces the same block.
    /// </summary>
    [McpServerTool(Name = "drawing_set_technical_requirements", ReadOnly = false, Destructive = true, Idempotent = true, OpenWorld = false)]
    [Description("Задать технические требования (блок над основной надписью). " +
        "ПЕРЕЗАПИСЫВАЕТ блок целиком: правя пункт, сначала прочитайте describe_drawing(sections=requirements); " +
        "help(topic=\"drawing-annotations\"). Возвращает число пунктов.")]
    public async Task<string> SetTechnicalRequirements(
        [Description("Текст; \\n разделяет пункты (\"1. …\\n2. …\")")] string text)
    {
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        // text is passed on as given. Splitting into items by \n is left to the service.
        await _drawing.SetTechnicalRequirementsAsync(text, CancellationToken.None);
        // Чтение обратно, не число заданных строк: число пунктов — это то, что уложилось в блок
        var applied = await _drawing.ReadTechnicalRequirementsAsync(CancellationToken.None);
        // Summarizes the read-back text with the same helper DescribeDrawing uses, so both tools
        // count items the same way.
        return "Технические требования заданы: " + TechnicalRequirementsText.Describe(applied) + ".";
    }

    /// <summary>
    /// Either changes the format of an existing sheet or adds a new one. The two sheet-number
    /// aliases are reconciled before anything else.
    /// </summary>
    [McpServerTool(Name = "drawing_set_sheet_format", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Задать формат и ориентацию листа sheetNumber (синоним sheet) или добавить новый лист (add=true; ответ — его номер для sheetNumber/sheet других инструментов). " +
        "format=user требует width/height > 0 и игнорирует landscape; у стандартного формата width/height = 0.")]
    public async Task<string> SetSheetFormat(
        [Description("A0|A1|A2|A3|A4|A5|user")] string format = "A4",
        [Description("true — альбомная, false — книжная")] bool landscape = false,
        [Description("Ширина, мм (только user)")] double width = 0,
        [Description("Высота, мм (только user)")] double height = 0,
        [Description("Номер листа (1 = первый); с add не задаётся")] int? sheetNumber = null,
        [Description("Добавить новый лист этого формата")] bool add = false,
        [Description("Синоним sheetNumber (как в других инструментах чертежа)")] int? sheet = null)
    {
        // sheetNumber и sheet — один параметр под разными именами: при обоих и расхождении молча брался бы первый.
        if (sheetNumber is { } sn && sheet is { } sh && sn != sh)
            throw new ArgumentException($"sheetNumber={sn} и sheet={sh} — это один параметр с разными значениями: задайте одно.");
        // Resolution order is sheetNumber, then sheet, then 1. For example, sheet=2 alone gives 2,
        // and neither gives 1.
        var sheetNo = sheetNumber ?? sheet ?? 1;
        // An omitted number resolves to 1, so this check accepts add=true together with an
        // explicit sheet of 1 and rejects any other number.
        if (add && sheetNo != 1)
            throw new ArgumentException("add=true добавляет НОВЫЙ лист — sheetNumber/sheet с ним не задаётся.");

        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        // Parsed after connecting, and used by both branches.
        var paperFormat = PaperFormats.Parse(format);

        if (add)
        {
            // The number of the new sheet comes from the result. The reply also states how many
            // sheets the drawing now has.
            var created = await _drawing.AddSheetAsync(paperFormat, landscape, width, height, CancellationToken.None);
            // Orientation is taken from the result, not from the landscape argument, so the reply
            // shows what was actually set.
            var createdOrient = created.Landscape ? "альбомная" : "книжная";
            return $"Добавлен лист {created.SheetNumber}: {created.Format}, {created.Width:0.#}×{created.Height:0.#} мм, {createdOrient} " +
                   $"(листов на чертеже: {created.SheetCount}).";
        }

        // The reply uses the format and size from the result rather than the inputs, with one
        // decimal, so 210 prints as 210 and 297.25 as 297.3.
        var r = await _drawing.SetSheetFormatAsync(paperFormat, landscape, width, height, sheetNo, CancellationToken.None);
        var orient = r.Landscape ? "альбомная" : "книжная";
        return $"Формат листа {sheetNo}: {r.Format}, {r.Width:0.#}×{r.Height:0.#} мм, {orient}.";
    }

    [McpServerTool(Name = "drawing_add_leader", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Поставить выноску: остриё в (x,y), текст на полке у (textX,textY) — локальная СК вида, мм, точки различны. " +
        "Точки читаются обратно, расхождение — отказ; help(topic=\"drawing-annotations\").")]
    public async Task<string> AddLeader(
        [Description("X острия, мм")] double x,
        [Description("Y острия, мм")] double y,
        [Description("X полки, мм")] double textX,
        [Description("Y полки, мм")] double textY,
        [Description("Текст на полке")] string text,
        [Description("auto | right | left | up | down")] string shelfDirection = "auto",
        [Description(ViewNumberHelp)] int viewNumber = -1)
    {
        // Connects before parsing shelfDirection, so a bad direction string fails after the
        // session is up.
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        var direction = ShelfDirections.Parse(shelfDirection);
        // The reply shows the shelf placement returned and r.Value, the text reported by the
        // service, rather than the text argument.
        var r = await _drawing.AddLeaderAsync(viewNumber, x, y, textX, textY, text, direction, CancellationToken.None);
        return $"Выноска поставлена на виде {r.ViewNumber}, полка{PlacedAt(r)}: «{r.Value}».";
    }

    /// <summary>
    /// x2 and y2 default to 0 and matter only for axis. For center, angle and size apply instead,
    /// and size 0 is described as automatic.
    /// </summary>
    [McpServerTool(Name = "drawing_add_axis", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Поставить осевую: kind=axis — отрезок (x1,y1)–(x2,y2); kind=center — центровая крестовина в (x1,y1). " +
        "Локальная СК вида, мм (точку модели переводит drawing_project_point).")]
    public async Task<string> AddAxis(
        [Description("X начала / центра крестовины, мм")] double x1,
        [Description("Y начала / центра крестовины, мм")] double y1,
        [Description("X конца (axis)")] double x2 = 0,
        [Description("Y конца (axis)")] double y2 = 0,
        [Description("axis | center")] string kind = "axis",
        [Description("Наклон крестовины, ° (center)")] double angle = 0,
        [Description("Полуось крестовины, мм (0 = авто)")] double size = 0,
        [Description(ViewNumberHelp)] int viewNumber = -1)
    {
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        var axisKind = AxisKinds.Parse(kind);
        var r = await _drawing.AddAxisAsync(viewNumber, axisKind, x1, y1, x2, y2, angle, size, CancellationToken.None);
        // r.Value supplies the noun after "поставлена", so the wording of the reply comes from the
        // service.
        return $"На виде {r.ViewNumber} поставлена {r.Value}.";
    }

    /// <summary>
    /// Read-only conversion that makes no change to the drawing. Its output feeds the coordinate
    /// arguments of the placement tools.
    /// </summary>
    [McpServerTool(Name = "drawing_project_point", ReadOnly = true, OpenWorld = false)]
    [Description("Перевести точку модели (мм, СК детали/сборки) в локальную СК ассоциативного вида — вход инструментов простановки. " +
        "СК вида целиком — describe_drawing(sections=view).")]
    public async Task<string> ProjectPoint(
        [Description("X в СК модели, мм")] double x,
        [Description("Y в СК модели, мм")] double y,
        [Description("Z в СК модели, мм")] double z,
        [Description(ViewNumberHelp)] int viewNumber = -1)
    {
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        // Returns the view-local coordinates as a tuple. The model point itself is echoed
        // unchanged in the reply.
        var (px, py) = await _drawing.ProjectPointAsync(viewNumber, x, y, z, CancellationToken.None);
        // Any negative viewNumber is printed as the main view, while 0 and positive numbers are
        // printed as they are.
        return $"Точка модели ({x:0.###}, {y:0.###}, {z:0.###}) лежит на виде {(viewNumber < 0 ? "главном" : viewNumber.ToString())} " +
               $"в ({px:0.###}, {py:0.###}) — это координаты для viewNumber-инструментов.";
    }

    /// <summary>
    /// Renders the active document to a raster file. format is parsed after connecting.
    /// </summary>
    [McpServerTool(Name = "drawing_export_image", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description("Отрисовать активный чертёж в растр — единственный способ увидеть наложения и выход за рамку. " +
        "PDF не поддерживается. Возвращает путь и размер файла.")]
    public async Task<string> ExportImage(
        [Description("Путь к файлу")] string path,
        [Description("png | jpg | bmp | gif | tif")] string format = "png",
        [Description("DPI (0 = экранное; мелкий текст — 300)")] int resolution = 0,
        [Description("В оттенках серого")] bool greyScale = false)
    {
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        var imageFormat = RasterImageFormats.Parse(format);
        // The path reported is the one the service returned, not the argument. The size is the
        // length of the returned byte array.
        var (finalPath, bytes) = await _drawing.ExportRasterAsync(path, imageFormat, resolution, greyScale, CancellationToken.None);
        // Resolution 0 is reported as screen resolution. The format shown is the raw argument
        // string.
        return $"Чертёж отрисован в {finalPath} ({bytes.Length} байт, {format}, " +
               $"{(resolution == 0 ? "экранное разрешение" : resolution + " DPI")}).";
    }

    // ──────────── Осмотр, исправление, виды, разрезы ────────────

    [McpServerTool(Name = "describe_drawing", ReadOnly = true, OpenWorld = false)]
    [Description("Осмотр активного чертежа или фрагмента (.cdw/.frw). Разделы (sections):\n" +
        "• objects — объекты по типам (геометрия, размеры, обозначения, вставки фрагментов) и габарит геометрии; kind даёт индексы для drawing_delete/drawing_move_object — help(topic=\"drawing-fixing\");\n" +
        "• view — паспорт вида: место на листе, масштаб, локальная СК замером — help(topic=\"drawing-views\");\n" +
        "• title_block — непустые графы листа sheet (графы модели помечены);\n" +
        "• requirements — технические требования.")]
    public async Task<string> DescribeDrawing(
        [Description("Разделы через запятую или all; пусто — objects")] string? sections = null,
        [Description("objects: all | dimension | linearDimension | diametralDimension | radialDimension | angularDimension | leader | rough | axis | centreMarker | line | circle | arc | text | insertion | …")] string kind = "all",
        [Description("objects: вид (без него — все); view: вид (без него — главный). " + ViewNumberHelp)] int? viewNumber = null,
        [Description("objects: сколько показать подробно при заданном kind")] int limit = 50,
        [Description("title_block: номер листа (1 = первый)")] int sheet = 1)
    {
        // Sections are parsed before connecting, and the parameter description states that empty
        // means objects.
        var wanted = DrawingSections.Parse(sections);
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        // Each requested section adds one block. Blocks always follow the order objects, view,
        // title_block, requirements, whatever order was given.
        var parts = new List<string>();

        // Only this section uses _drawing2d. viewNumber stays nullable here, so null lists objects
        // of all views.
        if (wanted.Contains("objects"))
            parts.Add((await _drawing2d.DescribeActiveAsync(kind, viewNumber, limit, CancellationToken.None)).Describe());

        // For the view section, null is mapped to -1, so the main view is described.
        if (wanted.Contains("view"))
            parts.Add((await _drawing.GetViewInfoAsync(viewNumber ?? -1, CancellationToken.None)).Describe());

        if (wanted.Contains("title_block"))
        {
            // Only non-empty columns come back. A zero count produces the empty-stamp message
            // instead of an empty list.
            var cells = await _drawing.ReadStampAsync(sheet, CancellationToken.None);
            // Cells flagged ManagedByModel get a note that their value is derived, matching the
            // columns named in NameColumnWarning.
            parts.Add(cells.Count == 0
                ? $"Основная надпись листа {sheet} пуста: ни одна из поддержанных граф не заполнена."
                : $"Основная надпись листа {sheet} ({cells.Count} непустых граф):\n" + string.Join("\n", cells.Select(c =>
                    $"  {c.Label} (графа {c.ColumnId}): «{c.Text}»" + (c.ManagedByModel ? " — графу ведёт модель/вид (значение производное)" : ""))));
        }

        if (wanted.Contains("requirements"))
        {
            // Read with the same call that SetTechnicalRequirements uses for its reply.
            var requirements = await _drawing.ReadTechnicalRequirementsAsync(CancellationToken.None);
            // Без блока на чертеже — «пуст», а не «1 пункт»: строк нет совсем.
            parts.Add(string.IsNullOrWhiteSpace(requirements)
                ? "Технические требования не заданы (блок пуст)."
                : $"Технические требования ({TechnicalRequirementsText.Describe(requirements)}):\n{requirements}");
        }

        // Blocks are separated by blank lines. Each block comes from its own Describe or text
        // builder.
        return string.Join("\n\n", parts);
    }

    /// <summary>
    /// In both branches, the combination of arguments is checked before connecting. The service's
    /// reply string is returned as is.
    /// </summary>
    [McpServerTool(Name = "drawing_delete", ReadOnly = false, Destructive = true, OpenWorld = false)]
    [Description("Удалить с чертежа, необратимо. target=object — один объект по адресу вид+kind+index из describe_drawing(sections=objects, kind=…); " +
        "несколько — от большего индекса к меньшему. target=view — вид целиком с обозначениями и линией разреза; вид 0 удалить нельзя. " +
        "help(topic=\"drawing-fixing\").")]
    public async Task<string> Delete(
        [Description("object | view")] string target,
        [Description(ViewNumberHelp + "; для view — явно")] int viewNumber = -1,
        [Description("object: конкретный тип из describe_drawing (группа dimension не принимается)")] string? kind = null,
        [Description("object: индекс внутри типа на этом виде")] int? index = null)
    {
        // Null becomes empty and falls into the default error. Case and surrounding spaces are
        // ignored.
        switch ((target ?? "").Trim().ToLowerInvariant())
        {
            case "object":
            {
                // A blank kind or a missing index is refused. index is passed on unchecked as a
                // plain int.
                if (string.IsNullOrWhiteSpace(kind) || index is null)
                    throw new ArgumentException("target=object: нужны kind и index (из describe_drawing(sections=objects, kind=…)).");
                await _session.ConnectAsync(cancellationToken: CancellationToken.None);
                return await _drawing.DeleteObjectAsync(viewNumber, kind, index.Value, CancellationToken.None);
            }
            case "view":
            {
                // Object-level arguments are refused for a view deletion, so a call meant for one
                // object cannot remove a whole view.
                if (!string.IsNullOrWhiteSpace(kind) || index is not null)
                    throw new ArgumentException("target=view удаляет вид целиком, kind и index ему не нужны. Один объект — target=object.");
                // -1 is the default, and elsewhere it means the main view. Here it is refused, so
                // an irreversible view deletion always names its view.
                if (viewNumber == -1)
                    throw new ArgumentException("target=view: укажите viewNumber явно — удаление вида необратимо.");
                await _session.ConnectAsync(cancellationToken: CancellationToken.None);
                return await _drawing.DeleteViewAsync(viewNumber, CancellationToken.None);
            }
            default:
                throw new ArgumentException($"Неизвестный target '{target}'. Допустимо: object | view.");
        }
    }

    /// <summary>
    /// Connects and passes everything to the service. Its string is the whole reply.
    /// </summary>
    [McpServerTool(Name = "drawing_move_view", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description("Переставить вид в (x,y) листа, мм; обозначения едут вместе с ним. Вид 0 не двигается. " +
        "Текущее положение — describe_drawing(sections=view).")]
    public async Task<string> MoveView(
        [Description("X вида на листе, мм")] double x,
        [Description("Y вида на листе, мм")] double y,
        [Description(ViewNumberHelp)] int viewNumber = -1)
    {
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        return await _drawing.MoveViewAsync(viewNumber, x, y, CancellationToken.None);
    }

    /// <summary>
    /// kind and arrowSide are parsed after connecting. Both the line endpoints and points go to the
    /// service, and scale 0 is described as inheriting the base view's scale.
    /// </summary>
    [McpServerTool(Name = "drawing_add_section_view", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Построить разрез или сечение: линия на базовом виде плюс производный вид. " +
        "Линию ведите в локальной СК базового вида (оси — describe_drawing(sections=view)) с запасом за габарит детали; " +
        "линия мимо детали отвергается. ЛОВУШКА: после правки модели перестраивается только первый разрез базового вида — " +
        "help(topic=\"drawing-sections\"). Возвращает паспорт вида, букву и число штриховок.")]
    public async Task<string> AddSectionView(
        [Description("X начала линии (СК базового вида), мм")] double x1,
        [Description("Y начала линии, мм")] double y1,
        [Description("X конца линии, мм")] double x2,
        [Description("Y конца линии, мм")] double y2,
        [Description("X нового вида на листе, мм")] double x,
        [Description("Y нового вида на листе, мм")] double y,
        [Description("cut (разрез, обычно) | section (только фигура в плоскости)")] string kind = "cut",
        [Description("Буква обозначения, 1–3 символа")] string label = "А",
        [Description("Сторона стрелок взгляда: left | right")] string arrowSide = "left",
        [Description("Масштаб (0 = как у базового)")] double scale = 0,
        [Description("Ломаная x0,y0,x1,y1,… вместо x1..y2 (ступенчатый разрез)")] double[]? points = null,
        [Description("Базовый вид линии разреза. " + ViewNumberHelp)] int baseViewNumber = -1)
    {
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        var sectionKind = SectionKinds.Parse(kind);
        var side = ArrowSides.Parse(arrowSide);
        var result = await _drawing.AddSectionViewAsync(
            baseViewNumber, x1, y1, x2, y2, label, sectionKind, x, y, side, scale, points, CancellationToken.None);
        // The result's Describe() is returned directly. Per the tool description it holds the view
        // details, the letter and the hatch count.
        return result.Describe();
    }

    /// <summary>
    /// Arguments are passed through unchanged, including dx and dy. The reply is the service's own
    /// string.
    /// </summary>
    [McpServerTool(Name = "drawing_move_object", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Сдвинуть объект вида на (dx,dy) ≠ 0, мм; адрес kind+index — как у drawing_delete(target=object). " +
        "Сдвиг проверяется замером. ЛОВУШКА: ассоциативный Ø/R не двигается, только свободный — help(topic=\"drawing-fixing\").")]
    public async Task<string> MoveObject(
        [Description("Конкретный тип из describe_drawing (не dimension)")] string kind,
        [Description("Индекс внутри типа на этом виде")] int index,
        [Description("Сдвиг по X, мм")] double dx,
        [Description("Сдвиг по Y, мм")] double dy,
        [Description(ViewNumberHelp)] int viewNumber = -1)
    {
        await _session.ConnectAsync(cancellationToken: CancellationToken.None);
        return await _drawing.MoveObjectAsync(viewNumber, kind, index, dx, dy, CancellationToken.None);
    }
}
