/*
 * Exposes MCP tools that build sketches on a part, update and read them back, measure text and
 * flat silhouettes, and create and place fragment files, returning a plain-text reply for each.
 * Most tools first connect the shared KOMPAS session, then parse and validate every input, run
 * contour cleanup and delegate the actual work to the injected PartModeler. Sketch creation and
 * update share one pipeline: entity expressions are evaluated, fillets and dimensions are checked
 * against minSegment, the contour is cleaned, dimensions are parsed against the cleaned entities
 * and resolved, and only then is the document touched. The silhouette measurement is the one tool
 * that uses no session and no modeler.
 */
using System.ComponentModel;
using ModelContextProtocol.Server;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Modeling;
using Kompas.Mcp.Core.Validation;

namespace Kompas.Mcp.Host.Tools;

/// <summary>
/// Эскизы рабочей детали: один вызов <c>sketch_create</c> создаёт эскиз на плоскости
/// и сразу строит в нём контур из примитивов — без интерактивного редактора КОМПАС.
/// </summary>
[McpServerToolType]
public sealed class SketchTools
{
    /// <summary>
    /// Description attributes need compile-time constants, so texts shared by several tool
    /// parameters live here; this one describes the sketch handle taken by sketch_update and
    /// sketch_describe.
    /// </summary>
    private const string SketchHandle =
        "Хендл эскиза из ответа sketch_create («sk_…»). Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")";
    /// <summary>
    /// Shared by sketch_create and sketch_update; dimension numbers refer to the entities of that
    /// same call after parsing.
    /// </summary>
    private const string Dimensions =
        "Управляющие размеры по номерам примитивов этого вызова; value — число или выражение от переменных, заведённых set_variable заранее. Привязка к модели — to.ref origin|xAxis|yAxis. help(topic=\"sketch-dimensions\")";
    /// <summary>
    /// Used by all four tools that take entities; zero disables cleanup, and the fillet and
    /// dimension checks below only trigger when it is positive.
    /// </summary>
    private const string MinSegment =
        "Порог чистки контура, мм: более короткие примитивы выбрасываются, соседи смыкаются; 0 — не чистить — help(topic=\"contour-cleanup\")";

    private const string Entities =
        "Примитивы: [{type, points, …}]; поля по type — help(topic=\"sketch-entities\")";

    private const string EntitiesFile =
        "Путь к JSON: [{type, …}] или {\"entities\": [...]}; можно вместе с entities";

    /// <summary>
    /// Every async tool awaits ConnectAsync on this session before doing anything else, even before
    /// validating its arguments.
    /// </summary>
    private readonly KompasSession _session;
    /// <summary>
    /// Performs all document work: evaluating expressions, opening and closing sketches, adding
    /// entities, measuring text, writing and placing fragments.
    /// </summary>
    private readonly PartModeler _modeler;
    /// <summary>
    /// Used only by sketch_update, to annotate its final reply.
    /// </summary>
    private readonly AutoValidation _autoValidation;

    /// <summary>
    /// Stores the three services without checks; a null one would only surface as a
    /// NullReferenceException at its first use.
    /// </summary>
    public SketchTools(KompasSession session, PartModeler modeler, AutoValidation autoValidation)
    {
        _session = session;
        _modeler = modeler;
        _autoValidation = autoValidation;
    }

    /// <summary>
    /// Validation runs in full before any sketch is opened, so a bad argument leaves the document
    /// unchanged; the base is then chosen in a fixed priority: planePoints, angle plane, faceIndex,
    /// point on a face, and finally plane with or without offset.
    /// </summary>
    [McpServerTool(Name = "sketch_create", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Создать эскиз детали и сразу построить контур (entities); эскиз закрывается, дописать — sketch_update(mode=append). " +
        "Основание — одно из: plane (+offset или +planeAngle/planeAxis), faceIndex, точка x,y,z на грани, planePoints — " +
        "help(topic=\"auxiliary-planes\"). " +
        "dimensions — управляющие размеры: help(topic=\"sketch-dimensions\"). " +
        "Возвращает хендл «sk_…».")]
    public async Task<string> Create(
        [Description("Базовая плоскость: XOY | XOZ | YOZ")] string? plane = null,
        [Description("Индекс грани из list_faces (надёжнее точки)")] int? faceIndex = null,
        [Description("X точки на грани, мм (мировые)")] double? x = null,
        [Description("Y точки на грани, мм")] double? y = null,
        [Description("Z точки на грани, мм")] double? z = null,
        [Description("Смещение от plane, мм: число или выражение — help(topic=\"parameter-expressions\")")] object? offset = null,
        [Description("Прямое направление смещения; у YOZ прямое = −X — help(topic=\"build-verification\")")] bool offsetDirection = true,
        [Description(Entities)] SketchEntityInput[]? entities = null,
        [Description(EntitiesFile)] string? entitiesFile = null,
        [Description(MinSegment)] double minSegment = 0,
        [Description("Имя эскиза в дереве")] string? name = null,
        [Description(Dimensions)] SketchDimensionInput[]? dimensions = null,
        [Description("Угол к plane, градусы: число или выражение; + по правилу правой руки вокруг planeAxis")] object? planeAngle = null,
        [Description("Ось поворота для planeAngle: X | Y | Z | edge:N (прямое ребро из list_edges)")] string? planeAxis = null,
        [Description("Три вершины модели [{x,y,z}] — плоскость через них; нормаль по порядку точек")] Point3dInput[]? planePoints = null)
    {
        // Connecting comes first, so a connection failure is reported even when the arguments are
        // also invalid.
        await _session.ConnectAsync();
        // planeAngle may be a number or an expression; tilt stays null when it is not given, which
        // later selects or skips the angle-plane branch.
        ParameterInput? tilt = ParameterInputs.ParseOptional(planeAngle, "planeAngle");
        // A blank or whitespace-only planeAxis counts as absent rather than as an invalid axis.
        AuxPlaneAxis? axis = string.IsNullOrWhiteSpace(planeAxis)
            ? null
            : SketchAuxPlane.ParseAxis(planeAxis);
        // Point checks run right after parsing, before the base-selection checks below.
        IReadOnlyList<Point3d>? vertices = planePoints is null
            ? null : Point3dInputs.Parse(planePoints, "planePoints");
        // Вершины проверяются сразу после разбора, до построения.
        if (vertices is not null)
            SketchAuxPlane.ValidatePoints(vertices);
        // The offset is parsed with a default of 0 only to learn whether an offset plane is
        // needed; that flag feeds the combination checks.
        bool hasOffset = SketchOffsetPlane.Required(
            ParameterInputs.Parse(offset, "offset", 0));
        // Any one of x, y or z counts as a point selection here, so x and y alone pass this check;
        // they then match no branch below and end in the exception at the final else.
        TargetSelection.RequireOne(
            (!string.IsNullOrWhiteSpace(plane), "plane (+offset или +planeAngle/planeAxis)"),
            (faceIndex.HasValue, "faceIndex (грань из list_faces)"),
            (x.HasValue || y.HasValue || z.HasValue, "x,y,z (точка на грани)"),
            (vertices is not null, "planePoints (три вершины)"));
        // Checks how plane, angle, axis and offset may be combined before anything is built.
        SketchAuxPlane.CheckAngleInputs(
            hasPlane: !string.IsNullOrWhiteSpace(plane),
            hasAngle: tilt.HasValue,
            hasAxis: axis is not null,
            hasOffset: hasOffset);
        // Rejects an offset combined with a face, a point or planePoints.
        SketchAuxPlane.CheckOffsetBase(
            hasOffset: hasOffset,
            hasFaceOrPoint: faceIndex.HasValue || x.HasValue || y.HasValue || z.HasValue,
            hasPoints: vertices is not null);
        // Only a numeric angle can be range-checked now; an expression's value is unknown until
        // the modeler evaluates it.
        if (tilt is { IsExpression: false } tiltValue)
            SketchAuxPlane.ValidateAngle(tiltValue);
        // plane! assumes that a plane was given together with the axis; the axis is checked
        // against that base plane.
        if (axis is not null)
            SketchAuxPlane.ValidateAxis(BasePlanes.Parse(plane!), axis);

        // Expressions are evaluated first, then fillets are rejected if minSegment is positive,
        // and only then is the contour cleaned, so cleanup never sees a fillet.
        var cleanup = ContourCleanup.Apply(
            FilletsWithoutCleanup(await ParseEvaluated(entities, entitiesFile), minSegment), minSegment);
        IReadOnlyList<SketchEntity> parsed = cleanup.Entities;
        // Parsed again for the offset branch; it uses the same arguments as the parse that
        // produced hasOffset.
        ParameterInput shift = ParameterInputs.Parse(offset, "offset", 0);
        // Collects notes from the angle and offset plane builders; its Text is spliced into every
        // reply after the handle.
        var report = new FeatureLinkReport();
        // Dimensions index into the cleaned list; a positive minSegment with dimensions is
        // rejected inside ParseDimensions, so cleanup cannot shift those indices.
        IReadOnlyList<SketchDimension> dims = ParseDimensions(dimensions, parsed, minSegment);
        // The entities to fix, and the anchoring text that follows, are computed only when
        // dimensions exist; a reference target or any diameter dimension counts as anchoring the
        // sketch to the model.
        IReadOnlyList<SketchFix> entityFixes = dims.Count > 0
            ? SketchDimensions.EntitiesToFix(
                parsed, SketchDimensions.Groups(parsed), dims)
            : Array.Empty<SketchFix>();
        // Без привязки эскиз висит в пустоте. Сигнал агенту — в ответе.
        string anchoring = dims.Count > 0
            ? SketchDimensions.DescribeAnchoring(
                entityFixes, dims.Any(d => d.To is { IsRef: true } || d.Kind == SketchDimensionKind.Diameter))
            : "";
        // Dimension values are resolved before a sketch is opened, so a failing expression stops
        // the call before the document changes.
        dims = SketchDimensions.WithValues(dims, await _modeler.ResolveDimensionValuesAsync(dims));

        // Stays empty unless the sketch lies on an auxiliary plane (three points or angle), where
        // the reply reports its unit normal.
        string normal = "";
        string id;
        string on;
        if (vertices is not null)
        {
            AuxPlaneSketch opened = await _modeler.OpenSketchOnThreePointsAsync(vertices, name);
            id = opened.Handle;
            on = SketchAuxPlane.DescribePoints(vertices);
            // В ответе — единичная нормаль плоскости.
            normal = SketchAuxPlane.DescribeNormal(opened.Normal);
        }
        else if (tilt is not null)
        {
            // Parses plane with the null-forgiving operator; the angle branch relies on plane
            // having been supplied.
            BasePlane basePlane = BasePlanes.Parse(plane!);
            AuxPlaneSketch opened = await _modeler.OpenSketchOnAnglePlaneAsync(
                basePlane, tilt.Value, axis, name, default, report);
            id = opened.Handle;
            on = SketchAuxPlane.DescribeAngle(basePlane, tilt.Value, axis);
            normal = SketchAuxPlane.DescribeNormal(opened.Normal);
        }
        else if (faceIndex is { } index)
        {
            // The face index comes from list_faces and is described only by its number in the
            // reply.
            id = await _modeler.OpenSketchOnFaceIndexAsync(index, name);
            on = $"грани [{index}]";
        }
        else if (x is { } px && y is { } py && z is { } pz)
        {
            // Reached only when all three coordinates are present; one or two of them fall through
            // to the exception.
            id = await _modeler.OpenSketchOnFaceAsync(px, py, pz, name);
            on = $"грани в точке ({px}, {py}, {pz})";
        }
        else if (!string.IsNullOrWhiteSpace(plane))
        {
            BasePlane basePlane = BasePlanes.Parse(plane);
            // A zero offset opens the sketch directly on the base plane; otherwise an offset plane
            // is built first, honouring offsetDirection.
            if (!SketchOffsetPlane.Required(shift))
            {
                id = await _modeler.OpenSketchAsync(basePlane, name);
                on = "плоскости " + plane;
            }
            else
            {
                id = await _modeler.OpenSketchOnOffsetPlaneAsync(
                    basePlane, shift, offsetDirection, name, default, report);
                on = SketchOffsetPlane.Describe(plane, shift);
            }
        }
        else
        {
            // Reached, for example, with x=1 and y=2 but no z: RequireOne accepted a point base,
            // yet no branch could use it.
            throw new ArgumentException(
                "Не задано основание эскиза: передайте plane (XOY|XOZ|YOZ), " +
                "либо faceIndex из list_faces, либо все три координаты точки на грани (x, y, z).");
        }

        // An empty entity list still yields a real sketch; it is closed so that a later
        // sketch_update can append to it.
        if (parsed.Count == 0)
        {
            // Пустой эскиз не остаётся открытым: он закрывается, геометрию дописывает sketch_update.
            await _modeler.CloseSketchAsync(id);
            return
                $"Эскиз создан на {on}, пустой. Хендл эскиза: {id}.{report.Text}{normal} " +
                "Геометрию добавляет sketch_update(mode=append).";
        }

        // No cleanup suffix is added on this path: dimensions imply minSegment is not positive, so
        // Cleanup would return an empty string anyway.
        if (dims.Count > 0)
        {
            (IReadOnlyList<string> notes, IReadOnlyList<(string, double?)> reachedDims, SketchConstraintState? state) =
                await _modeler.AddDimensionedEntitiesAsync(id, parsed, dims);
            return
                $"Эскиз создан на {on}, добавлено примитивов: {parsed.Count}, закрыт — можно строить операцию. Хендл эскиза: {id}.{report.Text}{normal}" +
                SketchDimensions.Describe(dims, reachedDims, state) + anchoring + Notes(notes);
        }

        // Without dimensions the entities are added directly, and the cleanup summary is appended
        // after the modeler's notes.
        IReadOnlyList<string> added = await _modeler.AddEntitiesAsync(id, parsed, true);
        return
            $"Эскиз создан на {on}, добавлено примитивов: {parsed.Count}, закрыт — можно строить операцию. Хендл эскиза: {id}.{report.Text}{normal}" + Notes(added) + Cleanup(cleanup);
    }

    /// <summary>
    /// fillet с чисткой контура не сочетается: чистка выбросила бы дугу-скругление
    /// и сдвинула номера примитивов.
    /// </summary>
    private static IReadOnlyList<SketchEntity> FilletsWithoutCleanup(
        IReadOnlyList<SketchEntity> parsed, double minSegment)
    {
        // The negated comparison also lets NaN through unchanged; for example, minSegment=0.5 with
        // any fillet entity throws, while 0 or a negative value returns the list as it is.
        if (!(minSegment > 0) || !SketchFillets.Any(parsed)) return parsed;
        throw new ArgumentException(
            "fillet не работает вместе с minSegment: чистка выбросила бы дугу-скругление и " +
            "сдвинула номера. Почистите контур отдельно или задайте minSegment=0.",
            nameof(minSegment));
    }

    /// <summary>
    /// Инструменты без решателя эскиза КОМПАС скругление fillet не строят.
    /// </summary>
    private static IReadOnlyList<SketchEntity> NoFillets(IReadOnlyList<SketchEntity> parsed)
    {
        // Used by the silhouette and fragment tools, which build geometry without the KOMPAS
        // sketch solver.
        if (!SketchFillets.Any(parsed)) return parsed;
        throw new ArgumentException(
            "fillet работает только в sketch_create и sketch_update: точное скругление находит решатель эскиза КОМПАС. Здесь его нет — нарисуйте скругление дугой.");
    }

    private static string Cleanup(ContourCleanupResult result)
    {
        // Returns nothing when cleanup was disabled or there was nothing before it, so callers can
        // always append the result.
        if (!(result.MinSegment > 0) || result.Before <= 0) return "";
        return " " + result.Describe();
    }

    private static string Notes(IReadOnlyList<string> notes)
    {
        // Null and empty notes are dropped; for ["a", "", "b"] the result is " a; b.", and for no
        // real notes it is an empty string.
        var real = notes.Where(n => !string.IsNullOrEmpty(n)).ToList();
        return real.Count == 0 ? "" : " " + string.Join("; ", real) + ".";
    }

    /// <summary>
    /// dimensions с чисткой контура не сочетаются: чистка сдвинула бы номера примитивов.
    /// </summary>
    private static IReadOnlyList<SketchDimension> ParseDimensions(
        SketchDimensionInput[]? dimensions, IReadOnlyList<SketchEntity> parsed, double minSegment)
    {
        // Only a non-empty array conflicts with a positive minSegment; null or an empty array
        // passes.
        if (minSegment > 0 && dimensions is { Length: > 0 })
        {
            throw new ArgumentException(
                "dimensions не работают вместе с minSegment: чистка выбрасывает примитивы, и номера указали бы на соседей. Почистите контур отдельно или задайте minSegment=0.",
                nameof(dimensions));
        }

        // The dimensions pass through SketchFillets.WithDimensions together with the entities, and
        // SketchDimensions.Parse then checks them against the same entity list.
        return SketchDimensions.Parse(
            SketchFillets.WithDimensions(parsed, dimensions!), parsed);
    }

    /// <summary>
    /// Выражения примитивов (entities и entitiesFile) вычисляются через
    /// PartModeler.EvaluateAsync и подставляются до SketchEntityInputs.Parse.
    /// </summary>
    private async Task<IReadOnlyList<SketchEntity>> ParseEvaluated(
        SketchEntityInput[]? entities, string? entitiesFile)
    {
        // A file is read only when a non-blank path is given; inline entities and file entities
        // are kept apart throughout.
        IReadOnlyList<SketchEntityInput>? fromFile =
            string.IsNullOrWhiteSpace(entitiesFile) ? null : SketchEntityFile.Read(entitiesFile);
        // Expressions are collected separately for each source, labelled with the parameter name,
        // so results can be routed back to their own list.
        IReadOnlyList<(string Name, ParameterInput Input)> inlineFound =
            SketchEntityExpressions.Collect(entities, nameof(entities));
        IReadOnlyList<(string Name, ParameterInput Input)> fileFound =
            SketchEntityExpressions.Collect(fromFile, nameof(entitiesFile));
        // With no expressions at all, no round trip to the modeler is made.
        if (inlineFound.Count + fileFound.Count == 0)
            return SketchEntityInputs.Parse(entities, fromFile);

        // One evaluation call covers both sources; results come back in the same order, inline
        // first: with 2 inline and 3 file expressions, values[0..1] go to entities and
        // values[2..4] to the file entities.
        IReadOnlyList<double> values = await _modeler.EvaluateAsync(
            [.. inlineFound, .. fileFound]);
        return SketchEntityInputs.Parse(
            SketchEntityExpressions.Substitute(
                entities, values.Take(inlineFound.Count).ToList()),
            SketchEntityExpressions.Substitute(
                fromFile, values.Skip(inlineFound.Count).ToList()));
    }

    /// <summary>
    /// Needs no open document: it builds a text entity from the arguments, has the modeler measure
    /// it, and adds a warning when the font is not installed.
    /// </summary>
    [McpServerTool(Name = "measure_text", ReadOnly = true, OpenWorld = false)]
    [Description(
        "Замерить надпись без построения: габарит глифов и ширина ячейки строки. Документ не нужен, активная деталь не трогается. Координаты — от левого края базовой линии. help(topic=\"sketch-text\").")]
    public async Task<string> MeasureText(
        [Description("Содержимое надписи")] string text,
        [Description("Высота прописной буквы (cap height), мм")] double height,
        [Description("Имя установленного шрифта, например «Lobster»")] string? fontName = null,
        [Description("Коэффициент ширины, 1.0 — нормальный")] double widthFactor = 1,
        [Description("Полужирное начертание")] bool bold = false,
        [Description("Курсив")] bool italic = false)
    {
        await _session.ConnectAsync();
        SketchEntity entity = TextMeasureInput.For(text, height, fontName, widthFactor, bold, italic);
        TextMetrics metrics = await _modeler.MeasureTextAsync(entity);
        string? fontNote = InstalledFonts.Warn(fontName);
        // For example, with no font warning the reply is the metrics description followed by ".";
        // with a warning, ". " and the warning follow it.
        return fontNote is null
            ? metrics.Describe(text) + "."
            : metrics.Describe(text) + ". " + fontNote + ".";
    }

    /// <summary>
    /// A purely local computation: it uses neither the session nor the modeler, which is why it is
    /// synchronous.
    /// </summary>
    [McpServerTool(Name = "sketch_measure_thickness", ReadOnly = true, OpenWorld = false)]
    [Description(
        "Замерить плоский силуэт без построения: ширина штриха, самое узкое место с координатами, число областей и таблица «внутренний офсет c (катет фаски 45°) → число кусков лица». Контур замкнут и без самопересечений — help(topic=\"silhouette-thickness\").")]
    public string MeasureThickness(
        [Description(Entities)] SketchEntityInput[]? entities = null,
        [Description(EntitiesFile)] string? entitiesFile = null,
        [Description(MinSegment)] double minSegment = 0,
        [Description("Офсеты таблицы, мм; пусто — сетка вокруг узкого места")] double[]? offsets = null,
        [Description("Шаг растра, мм/пиксель (0.002…1.0); 0 — по габариту")] double resolution = 0)
    {
        // Fillets are rejected before cleanup because a fillet can only be resolved by the sketch
        // solver.
        ContourCleanupResult cleanup = ContourCleanup.Apply(
            NoFillets(SketchEntityInputs.Parse(entities, entitiesFile)), minSegment);
        // Checked after cleanup, so an empty input list is rejected here.
        if (cleanup.Entities.Count == 0)
        {
            throw new ArgumentException(
                "Примитивы не переданы: задайте entities или entitiesFile.");
        }

        SilhouetteMeasurement result = SilhouetteMeasure.Measure(
            cleanup.Entities, resolution, offsets);
        // Cleanup returns a leading space for inline use; it is trimmed here so the summary can
        // stand on its own line above the measurement.
        string about = Cleanup(cleanup).TrimStart();
        return about.Length == 0 ? result.Describe() : about + "\n" + result.Describe();
    }

    /// <summary>
    /// Builds the contour in a fragment file rather than in the active document and reports the
    /// fragment's actual extents.
    /// </summary>
    [McpServerTool(Name = "fragment_create", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Построить контур во фрагменте (*.frw) и сохранить в файл. Активный документ не меняется. Ответ — фактический габарит. Вставка в чертёж — fragment_place.")]
    public async Task<string> FragmentCreate(
        [Description("Путь к *.frw; каталог создаётся")] string path,
        [Description(Entities)] SketchEntityInput[]? entities = null,
        [Description(EntitiesFile)] string? entitiesFile = null,
        [Description(MinSegment)] double minSegment = 0)
    {
        await _session.ConnectAsync();
        ContourCleanupResult cleanup = ContourCleanup.Apply(
            NoFillets(SketchEntityInputs.Parse(entities, entitiesFile)), minSegment);
        IReadOnlyList<SketchEntity> parsed = cleanup.Entities;
        // Checked after cleanup, so no file is written when the entity list is empty.
        if (parsed.Count == 0)
        {
            // Пустой фрагмент не сохраняется: ошибка ввода отвечается сразу.
            throw new ArgumentException(
                "Примитивы не переданы: задайте entities или entitiesFile.");
        }

        FragmentResult result = await _modeler.CreateFragmentAsync(parsed, path);
        return
            $"Фрагмент сохранён: {result.SavedPath}. Примитивов: {result.Count}, " +
            $"габарит содержимого {result.DescribeGabarit()}.{Cleanup(cleanup)}";
    }

    /// <summary>
    /// The mode defaults to copy; parsing and all placement rules are delegated to
    /// FragmentPlaceModes and the modeler.
    /// </summary>
    [McpServerTool(Name = "fragment_place", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Вставить фрагмент (*.frw) в активный 2D-документ. Ответ — состав документа после вставки.")]
    public async Task<string> FragmentPlace(
        [Description("Путь к *.frw")] string path,
        [Description("X точки вставки, мм")] double x = 0,
        [Description("Y точки вставки, мм")] double y = 0,
        [Description("reference — ссылка на файл (правка файла меняет все вставки) | copy — копия в документе | local — локальная вставка этого документа | explode — россыпь примитивов без связи с файлом")] string? mode = "copy",
        [Description("Поворот, градусы")] double angle = 0,
        [Description("Масштаб (1 — как есть)")] double scale = 1,
        [Description("Зеркально (не для explode)")] bool mirror = false,
        [Description("Имя вставки")] string? name = null)
    {
        await _session.ConnectAsync();
        FragmentPlaceMode parsedMode = FragmentPlaceModes.Parse(mode);
        FragmentPlaceResult result = await _modeler.PlaceFragmentAsync(
            path, x, y, angle, scale, parsedMode, name, mirror);
        return result.Describe();
    }

    /// <summary>
    /// Marked destructive because replace removes existing geometry; input is fully validated
    /// before UpdateSketchAsync makes any change.
    /// </summary>
    [McpServerTool(Name = "sketch_update", ReadOnly = false, Destructive = true, OpenWorld = false)]
    [Description(
        "Изменить геометрию эскиза, не удаляя построенного на нём; операции перестраиваются сами. Параметры — как у sketch_create. Ловушка: replace не транзакционен — при сбое примитива старая геометрия уже стёрта.")]
    public async Task<string> Update(
        [Description(SketchHandle)] object? sketchId,
        [Description("replace — заменить всю геометрию | append — дописать")] string mode = "replace",
        [Description(Entities)] SketchEntityInput[]? entities = null,
        [Description(EntitiesFile)] string? entitiesFile = null,
        [Description(MinSegment)] double minSegment = 0,
        [Description(Dimensions)] SketchDimensionInput[]? dimensions = null)
    {
        await _session.ConnectAsync();
        // The handle may arrive as any JSON value and is parsed into its string form; mode is then
        // trimmed and lowercased, so " Append " selects Append, while null, empty or
        // whitespace-only text selects Replace.
        string sketch = BuildHandleInputs.Parse(sketchId, nameof(sketchId));
        // Режим разбирается до разбора геометрии.
        SketchUpdateMode parsedMode = (mode?.Trim().ToLowerInvariant()) switch
        {
            "replace" or "" or null => SketchUpdateMode.Replace,
            "append" => SketchUpdateMode.Append,
            _ => throw new ArgumentException(
                $"mode='{mode}' не поддерживается: ожидается replace или append.",
                nameof(mode)),
        };
        // Same pipeline as sketch_create: evaluate expressions, reject fillets with a positive
        // minSegment, then clean the contour.
        ContourCleanupResult cleanup = ContourCleanup.Apply(
            FilletsWithoutCleanup(await ParseEvaluated(entities, entitiesFile), minSegment), minSegment);
        IReadOnlyList<SketchEntity> parsed = cleanup.Entities;
        // Unlike sketch_create, an empty list is an error here, even in append mode.
        if (parsed.Count == 0)
        {
            // Пустая геометрия отвергается до изменений: пустой эскиз ломает операции на нём.
            throw new ArgumentException(
                "Примитивы не переданы: задайте entities или entitiesFile. Чтобы просто опустошить эскиз, передайте mode=replace и хотя бы один примитив — пустой эскиз ломает операции, которые на нём стоят.");
        }

        IReadOnlyList<SketchDimension> dims = ParseDimensions(dimensions, parsed, minSegment);
        IReadOnlyList<SketchFix> entityFixes = dims.Count > 0
            ? SketchDimensions.EntitiesToFix(
                parsed, SketchDimensions.Groups(parsed), dims)
            : Array.Empty<SketchFix>();
        // Без привязки эскиз висит в пустоте. Сигнал агенту — в ответе.
        string anchoring = dims.Count > 0
            ? SketchDimensions.DescribeAnchoring(
                entityFixes, dims.Any(d => d.To is { IsRef: true } || d.Kind == SketchDimensionKind.Diameter))
            : "";
        // Values are resolved before the update, so a failing expression leaves the sketch
        // untouched.
        dims = SketchDimensions.WithValues(dims, await _modeler.ResolveDimensionValuesAsync(dims));
        var result = await _modeler.UpdateSketchAsync(
            sketch, parsed, parsedMode,
            dimensions: dims);

        // The extents are read after the update, so they reflect the new geometry; the whole reply
        // then passes through AnnotateAsync.
        string verb = parsedMode == SketchUpdateMode.Replace
            ? $"заменено: удалено объектов {result.Removed} (примитивы вместе с размерами), построено примитивов {result.Added}"
            : $"дописано примитивов: {result.Added}";
        // Габарит эскиза — в ответ, в точных мм.
        return await _autoValidation.AnnotateAsync(
            "Эскиз " + sketch + " переиздан (" + verb + ")" + await GabaritAsync(sketch) + "." +
            SketchDimensions.Describe(dims, result.Dimensions, result.ConstraintsState) + anchoring + Notes(result.Notes) + Cleanup(cleanup));
    }

    /// <summary>
    /// Габарит эскиза по SketchDescription.MinX…: нет любой из границ — пустой суффикс.
    /// Сбой запроса габарита — пояснение в суффиксе: перестроение эскиза уже произошло.
    /// </summary>
    private async Task<string> GabaritAsync(string sketchId)
    {
        // A failure here is turned into text rather than rethrown, because the sketch has already
        // been rebuilt and the reply must still report that.
        try
        {
            SketchDescription description = await _modeler.DescribeSketchAsync(sketchId);
            // Returns an empty suffix when any one of the four bounds is missing.
            if (description.MinX is not { } loX ||
                description.MinY is not { } loY ||
                description.MaxX is not { } hiX ||
                description.MaxY is not { } hiY)
                return "";
            string partial = description.GabaritComplete
                ? "" : ", габарит неполон — КОМПАС отдал его не по всем объектам";
            // Invariant formatting keeps "." as the decimal separator; for MinX=-5 and MaxX=15 the
            // width shows as 20.000.
            return FormattableString.Invariant(
                $", габарит {hiX - loX:F3}×{hiY - loY:F3} мм, X[{loX:F3}; {hiX:F3}], Y[{loY:F3}; {hiY:F3}]{partial}");
        }
        catch (Exception ex)
        {
            // Only the exception message is kept, inside parentheses after the main sentence.
            return $" (габарит прочитать не удалось: {ex.Message})";
        }
    }

    /// <summary>
    /// Reads the sketch without changing it and lists every primitive by its position in the
    /// modeler's list.
    /// </summary>
    [McpServerTool(Name = "sketch_describe", ReadOnly = true, OpenWorld = false)]
    [Description(
        "Прочитать эскиз без изменений: примитивы с координатами (мм), их число и габарит. Координаты — у отрезков, окружностей, точек и дуг; прочие типы только в счёте. help(topic=\"sketch-entities\").")]
    public async Task<string> Describe(
        [Description(SketchHandle)] object? sketchId)
    {
        await _session.ConnectAsync();
        string sketch = BuildHandleInputs.Parse(sketchId, nameof(sketchId));
        SketchDescription description = await _modeler.DescribeSketchAsync(sketch);
        // An empty sketch gets a one-line reply with no extents or listing.
        if (description.Total == 0)
            return $"Эскиз {sketch} пуст.";

        // Counts per type appear in the order each type is first met in the list.
        var summary = description.Primitives
            .GroupBy(p => p.Type)
            .Select(g => $"{g.Key}: {g.Count()}")
            .ToList();
        // Primitives whose geometry string is empty are still listed by index and type, with a
        // note that their coordinates are not read.
        var lines = description.Primitives
            .Select((p, i) =>
                $"  [{i}] {p.Type}{(p.Geometry.Length > 0 ? " " + p.Geometry : " (координаты не разбираются)")}")
            .ToList();
        // Formatted in the current culture with up to three decimals, so 12.3456 prints as 12.346;
        // a missing bound gives the "unknown" text instead.
        string gabarit = description.MinX is not { } loX ||
                         description.MinY is not { } loY ||
                         description.MaxX is not { } hiX ||
                         description.MaxY is not { } hiY
            ? "габарит неизвестен — КОМПАС не отдал его ни по одному объекту"
            : $"габарит X [{loX:0.###}; {hiX:0.###}], Y [{loY:0.###}; {hiY:0.###}], {hiX - loX:0.###} × {hiY - loY:0.###} мм" +
              (description.GabaritComplete ? "" : " (НЕПОЛНЫЙ: КОМПАС не отдал габарит части объектов)");
        // Reports whether the sketch was closed when it was read.
        string closed = description.WasClosed ? "закрыт" : "открыт";
        return
            $"Эскиз {sketch} ({closed}), примитивов {description.Total} — {string.Join(", ", summary)}. " +
            $"{gabarit}.\n" + string.Join("\n", lines);
    }
}
