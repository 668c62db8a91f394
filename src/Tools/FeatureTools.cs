/*
 * Exposes part-modelling operations as MCP tools: primitives, extrusions, revolutions, fillets,
 * chamfers, shells, ribs, sweeps, lofts, patterns, holes, drafts, and deleting, suppressing,
 * renaming and rebuilding tree nodes. Each tool connects the session, turns loosely typed
 * arguments (numbers or expressions, opaque handles, text keys) into core input types, and hands
 * the build to PartModeler, HoleService or PrimitiveService. Extrude, revolve, sweep and loft
 * first capture a PartBuildState for an expectation; after the build they pass that expectation
 * and the captured state to AutoValidation, so the capture has to happen before the build. Cuts
 * with no explicit direction go through CutWithChosenSide, which builds forward, compares volumes
 * and rebuilds in reverse when nothing was removed. Most tools create a FeatureLinkReport per
 * call, let the service fill it and append its Text to the Russian reply.
 */
using System.ComponentModel;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Modeling;
using Kompas.Mcp.Core.Query;
using Kompas.Mcp.Core.Validation;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>
/// Tools that build and edit part features: primitives, extrusions, revolutions, fillets, chamfers, shells, ribs,
/// sweeps, lofts, patterns, holes, drafts and edits of the feature tree.
/// </summary>
[McpServerToolType]
public sealed class FeatureTools
{
    /// <summary>
    /// Shared connection; every tool awaits ConnectAsync on it before calling the modeler. Pattern
    /// delays this until its arguments have been parsed.
    /// </summary>
    private readonly KompasSession session;
    /// <summary>
    /// Does most of the building, deleting, suppressing and renaming, and also supplies sketch
    /// planes and section boxes for the build expectations.
    /// </summary>
    private readonly PartModeler modeler;
    /// <summary>
    /// Builds hole series and returns one id per centre, in the order of the centres.
    /// </summary>
    private readonly HoleService holes;
    /// <summary>
    /// Builds the sketchless bodies of the primitive tool.
    /// </summary>
    private readonly PrimitiveService primitives;
    /// <summary>
    /// Used only to turn a face index into the centre point of that face.
    /// </summary>
    private readonly ModelInspectionService inspection;
    /// <summary>
    /// Captures the part state before a build and annotates the reply of every tool except
    /// feature_rename, which returns its text directly.
    /// </summary>
    private readonly AutoValidation autoValidation;

    /// <summary>
    /// All collaborators come from the host's dependency injection and are stored without checks.
    /// </summary>
    public FeatureTools(
        KompasSession session,
        PartModeler modeler,
        HoleService holes,
        PrimitiveService primitives,
        ModelInspectionService inspection,
        AutoValidation autoValidation
    )
    {
        this.session = session;
        this.modeler = modeler;
        this.holes = holes;
        this.primitives = primitives;
        this.inspection = inspection;
        this.autoValidation = autoValidation;
    }

    /// <summary>The handle line of a creating tool's reply, or a warning when the tree node was not recognised.</summary>
    private static string HandleText(string? id) =>
        id is { Length: > 0 }
            ? $"Хендл операции: {id}."
            : "⚠ Хендл операции выдать не удалось (узел дерева не опознан) — удалить или размножить эту операцию будет нечем; сама операция построена.";

    /// <summary>What a holes service hands back for a set of holes: one <c>Handle:</c> when a single hole comes back,
    /// otherwise the series' handles by input order.</summary>
    private static string HandlesText(IReadOnlyList<string> ids)
    {
        // No ids gives an empty string, so the reply carries no handle line at all.
        if (ids.Count == 0)
        {
            return "";
        }
        // Keeps the non-empty ids in input order, e.g. ["op_1", "", "op_3"] gives ["op_1",
        // "op_3"].
        List<string> handles = [.. ids.Where(i => i is { Length: > 0 })];
        // Every hole got a handle: a single id gets the singular wording, several are joined in
        // point order.
        if (handles.Count == ids.Count)
        {
            return ids.Count == 1
                ? $"Хендл операции: {handles[0]}."
                : $"Хендлы операций (по порядку точек): {string.Join(", ", handles)}.";
        }

        // Some holes lack a handle: the tail lists the handles that were issued, or is empty when
        // none were.
        string tail = handles.Count == 0 ? "" : $" Выданы: {string.Join(", ", handles)}.";
        // For the three-hole example above the warning reads "(2 из 3)" and ends with " Выданы:
        // op_1, op_3."
        return $"⚠ Хендл выдан не всем отверстиям серии ({handles.Count} из {ids.Count}): узел дерева "
            + $"опознать не удалось, удалить или размножить такое отверстие нечем.{tail}";
    }

    /// <summary>
    /// A constant so it can be concatenated into Description attributes, which need compile-time
    /// values. It is appended to every tool that accepts expression sizes.
    /// </summary>
    private const string ExpressionHelp = "Размеры — число или выражение от переменных: help(topic=\"parameter-expressions\").";

    private const string OpName = "Имя операции в дереве";

    /// <summary>
    /// The MCP hints mark the tool as modifying the model but not destructive, and as not reaching
    /// outside the session.
    /// </summary>
    [McpServerTool(Name = "primitive", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Элементарное тело без эскиза: block (x,y,z — угол) | cylinder | sphere | cone (x,y,z — центр основания). "
            + ExpressionHelp
            + " Возвращает хендл «op_…»; объём сверяется с номиналом — help(topic=\"build-verification\")."
    )]
    public async Task<string> Primitive(
        [Description("block | cylinder | sphere | cone")] string kind,
        [Description("X точки привязки, мм")] object? x = null,
        [Description("Y точки привязки, мм")] object? y = null,
        [Description("Z точки привязки, мм")] object? z = null,
        [Description("Длина по X, мм (block)")] object? length = null,
        [Description("Ширина по Y, мм (block)")] object? width = null,
        [Description("Высота вдоль оси, мм (block | cylinder | cone)")] object? height = null,
        [Description("Диаметр, мм (cylinder | sphere | основание cone)")] object? diameter = null,
        [Description("new — отдельное тело | union | subtract | intersect")] string result = "new",
        [Description("Прямое направление высоты (false — обратное)")] bool forward = true,
        [Description("Имя операции в дереве")] string? name = null,
        [Description("Ось cylinder/cone: X | Y | Z")] string axis = "Z"
    )
    {
        await session.ConnectAsync();
        // The kind, the boolean result and the axis are parsed from text keys. The axis defaults
        // to "Z", so cylinders and cones stand along Z unless told otherwise.
        PrimitiveKind parsedKind = Primitives.ParseKind(kind);
        PrimitiveResult parsedResult = Primitives.ParseResult(result);
        CoordinateAxis parsedAxis = CoordinateAxes.Parse(axis);
        // Each omitted anchor coordinate defaults to 0, so a primitive with no x, y or z is
        // anchored at the origin.
        ParameterInput px = ParameterInputs.Parse(x, "x", 0d);
        ParameterInput py = ParameterInputs.Parse(y, "y", 0d);
        ParameterInput pz = ParameterInputs.Parse(z, "z", 0d);
        // Collects link notes from the service during the build; its Text is appended to the
        // reply.
        FeatureLinkReport report = new();
        // Each size is passed as null when it was not given, so the service decides per kind which
        // sizes are needed (length and width for block, diameter for cylinder, sphere and cone).
        string createdId = await primitives.PrimitiveAsync(
            parsedKind,
            px,
            py,
            pz,
            Optional(length, "length"),
            Optional(width, "width"),
            Optional(height, "height"),
            Optional(diameter, "diameter"),
            parsedResult,
            forward,
            name,
            parsedAxis,
            report: report
        );
        // The reply uses the lower-cased enum member name of the parsed kind.
        string shape = parsedKind.ToString().ToLowerInvariant();
        // PrimitiveResult.Boss, Cut and Intersect get their own wording; any other value,
        // including the default "new", reads as a separate body.
        string fate = parsedResult switch
        {
            PrimitiveResult.Boss => "объединён с телом",
            PrimitiveResult.Cut => "вычтен из тела",
            PrimitiveResult.Intersect => "оставлено пересечение",
            _ => "создан отдельным телом",
        };
        // The axis is named in the reply only when it is not the default Z, e.g. ", ось X".
        string axisTail = parsedAxis == CoordinateAxis.Z ? "" : $", ось {parsedAxis}";
        // Only the reply text is passed here: no expectation and no captured state are given for
        // primitives.
        return await autoValidation.AnnotateAsync(
            $"Примитив {shape} в ({px}, {py}, {pz}){axisTail} — {fate}. {HandleText(createdId)}{report.Text}"
        );
    }

    /// <summary>An optional size: <c>null</c> when the argument was not given.</summary>
    private static ParameterInput? Optional(object? raw, string parameter) => ParameterInputs.ParseOptional(raw, parameter);

    /// <summary>
    /// The boss/cut mode, the depth alternatives (depth, throughAll, untilFace) and the thin-wall
    /// options all map onto a single modeler.ExtrudeAsync call.
    /// </summary>
    [McpServerTool(Name = "extrude", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Выдавить эскиз: boss — добавить материал, cut — вырезать. "
            + ExpressionHelp
            + " Возвращает хендл «op_…». "
            + "Ловушка: у cut forward=true режет внутрь материала, противоположно boss; при untilFace сторону задаёт грань, а не forward — help(topic=\"build-verification\")."
    )]
    public async Task<string> Extrude(
        [Description("Хендл эскиза. Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")")] object sketchId,
        [Description("boss (умолч.) | cut")] string mode = "boss",
        [Description("Глубина, мм (не при throughAll/untilFace)")] object? depth = null,
        [Description("Насквозь (только cut)")] bool throughAll = false,
        [Description("Индекс грани из list_faces: идти ДО неё (вместо depth; грань как неограниченная поверхность)")]
            int? untilFace = null,
        [Description("Прямое направление; у cut без него сторону выбирает сервер")] bool? forward = null,
        [Description("Толщина тонкой стенки, мм; 0 — сплошное сечение")] object? thinThickness = null,
        [Description("outward — ободок наружу | inward — внутрь контура | both — контур по середине стенки")] string thinSide =
            "outward",
        [Description("Имя операции в дереве")] string? name = null
    )
    {
        await session.ConnectAsync();
        // "boss" or "add" gives false, "cut" gives true; a null mode counts as boss.
        bool cut = ParseCutMode(mode);
        ThinSide side = ThinSides.Parse(thinSide);
        // Depth and wall thickness default to 0 when absent. A wall of 0 means a solid section,
        // and no wall is then mentioned in the reply.
        ParameterInput depthInput = ParameterInputs.Parse(depth, "depth", 0d);
        ParameterInput thicknessInput = ParameterInputs.Parse(thinThickness, "thinThickness", 0d);
        // Checks the combination of depth, throughAll and untilFace before any building. It uses
        // IsGiven on the raw argument, because the parsed depth is always 0 when omitted.
        ExtrudeUntilFace.Validate(ParameterInputs.IsGiven(depth), throughAll, untilFace);
        FeatureLinkReport report = new();
        // The sketch handle is opaque text; BuildHandleInputs rejects values that are not handles.
        string sketch = BuildHandleInputs.Parse(sketchId, "sketchId");

        // A depth is known ahead only when it is a plain number and the extrusion is not
        // through-all or up to a face. E.g. depth=20 gives 20, while depth="h*2" or
        // throughAll=true gives null.
        double? depthMm = !throughAll && untilFace is null && !depthInput.IsExpression ? depthInput.Value : null;
        BuildExpectation? expectation;
        // A cut only has to remove material, so no shape is predicted for it.
        if (cut)
        {
            expectation = new VolumeRemoval();
        }
        else
        {
            // A boss up to a face has no predictable extent, so its sketch plane is not looked up.
            // A sketch whose plane comes back null also ends with no expectation.
            SketchPlane? plane = untilFace is null ? await modeler.SketchPlaneAsync(sketch) : null;
            // The predicted box grows along the plane's normal axis, in the direction forward
            // gives. An absent forward counts as true, the same default CutWithChosenSide builds
            // with. The box starts from the sketch's own section box.
            expectation =
                plane is null
                    ? null
                    : new AxialExtrusion(plane.Axis, plane.GrowsTowardPositive(forward ?? true), depthMm, (await modeler.SectionBoxesAsync([sketch]))[0]);
        }
        // Captured before the build because the annotation compares this state with the part after
        // it. A null expectation may yield a null state.
        PartBuildState? before = await autoValidation.CaptureAsync(expectation);

        (string createdId, string note) = await CutWithChosenSide(
            cut
                // A cut bounded by a face is not retried on the other side: the face sets it.
                && untilFace is null,
            forward,
            before,
            expectation,
            (fwd, rep) =>
                modeler.ExtrudeAsync(sketch, depthInput, cut, fwd, throughAll: throughAll, thinWall: thicknessInput, thinSide: side, name: name, report: rep, untilFace: untilFace),
            report
        );
        // Applies only to a boss that is not bounded by a face and whose depth was unknown ahead
        // of the build.
        if (untilFace is null && expectation is AxialExtrusion extrude && extrude.Depth is null)
        {
            // A depth not known up front (an expression or through-all) is checked against the depth the build resolved.
            if (report.ResolvedDepth is double resolvedDepth)
                expectation = extrude with { Depth = resolvedDepth };
        }
        // The reply names the cut or boss, and the extent: through-all, up to face N, or the depth
        // as entered (number or expression).
        string act = cut ? "Вырез" : "Выдавливание";
        string how = throughAll ? "насквозь"
            : (untilFace is { } face ? $"до грани {face}" : $"на {depthInput} мм");
        // The wall part appears for an expression thickness or a positive number, with the side
        // key in lower case.
        string wall = (thicknessInput.IsExpression || thicknessInput.Value > 0)
            ? $", стенка {thicknessInput} мм ({side.ToString().ToLowerInvariant()})" : "";
        // Passes the possibly depth-completed expectation and the pre-build state so the
        // annotation can verify the extrusion.
        return await autoValidation.AnnotateAsync(
            $"{act} выдавливанием {how}{wall} создан(о). Хендл операции: {createdId}.{note}{report.Text}",
            expectation,
            before
        );
    }

    /// <summary>
    /// Builds once and, for an eligible cut with no explicit direction, checks that volume dropped;
    /// if not, it deletes the forward result and rebuilds in reverse. The returned note tells the
    /// caller the server picked the side.
    /// </summary>
    private async Task<(string Id, string Note)> CutWithChosenSide(bool cut, bool? forward, PartBuildState? before, BuildExpectation? expectation, Func<bool, FeatureLinkReport, Task<string>> build, FeatureLinkReport report)
    {
        // The first build always runs with forward when it is given, and true otherwise.
        string id = await build(forward ?? true, report);
        // The first build stands as it is when the operation is not a retry-eligible cut, the
        // caller fixed the direction, or no volume was captured before the build.
        if (!cut || forward is not null || before?.Volume is not { } was)
        {
            return (id, "");
        }
        // Captured with the same expectation as the state before, so the two volumes can be
        // compared.
        PartBuildState? after = await autoValidation.CaptureAsync(expectation);
        // Any drop above 1e-6 counts as removed material: 1000 before and 999.5 after keeps the
        // build, 1000 and 1000 triggers the retry. An unknown volume afterwards also keeps it.
        if (after?.Volume is not { } now || was - now > 1e-6)
        {
            return (id, "");
        }
        // The forward cut removed no material: delete it and build the reverse side instead.
        await modeler.DeleteAsync(id);
        // Notes from the deleted forward build are dropped so that only the reverse build's links
        // reach the reply.
        report.Clear();
        try
        {
            // The reverse build gets the same report, now empty.
            id = await build(false, report);
        }
        catch (Exception e)
        {
            // By this point the forward cut has already been deleted, so the message tells the
            // caller the model matches its state before the call. The original exception is kept
            // as the inner one.
            throw new InvalidOperationException(
                "Вырез в прямую сторону (forward=true) не убрал материала и удалён, а в обратную не построился: "
                    + e.Message
                    + " Модель — как до вызова; проверьте эскиз и задайте forward явно.",
                e
            );
        }
        // Appended straight after the handle in the reply, so the caller learns that forward=false
        // was used.
        return (id, " Сторону выбрал сервер: в прямую (forward=true) вырез не убрал материала, построен с forward=false.");
    }

    [McpServerTool(Name = "revolve", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Вращать эскиз вокруг его осевой линии (примитив type=axis в том же эскизе): boss — добавить материал, cut — вырезать. "
            + ExpressionHelp
            + " Возвращает хендл «op_…»."
    )]
    public async Task<string> Revolve(
        [Description("Хендл эскиза с профилем и осью. Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")")] object sketchId,
        [Description("boss (умолч.) | cut")] string mode = "boss",
        [Description("Угол, градусы (0..360], по умолчанию 360")] object? angle = null,
        [Description("Прямое направление; у cut без него сторону выбирает сервер")] bool? forward = null,
        [Description("Имя операции в дереве")] string? name = null
    )
    {
        await session.ConnectAsync();
        bool cut = ParseCutMode(mode);
        // An omitted angle means a full turn of 360°; expressions are passed through unresolved.
        ParameterInput angleInput = ParameterInputs.Parse(angle, "angle", 360d);
        FeatureLinkReport report = new();
        string sketch = BuildHandleInputs.Parse(sketchId, "sketchId");
        // Only a cut gets an expectation (volume removal); a boss revolve is annotated without a
        // shape check.
        BuildExpectation? expectation = cut ? new VolumeRemoval() : null;
        PartBuildState? before = await autoValidation.CaptureAsync(expectation);
        (string createdId, string note) = await CutWithChosenSide(
            cut,
            forward,
            before,
            expectation,
            (fwd, rep) => modeler.RevolveAsync(sketch, angleInput, cut, fwd, name: name, report: rep),
            report
        );
        // The reply prints the angle as entered, followed by the degree sign.
        string act = cut ? "Вырез вращением" : "Вращение";
        return await autoValidation.AnnotateAsync(
            $"{act} на {angleInput}° создан(о). Хендл операции: {createdId}.{note}{report.Text}",
            expectation,
            before
        );
    }

    [McpServerTool(Name = "fillet_edge", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Скруглить рёбра радиусом radius одной операцией. Рёбра — одним из способов: edgeIndices | points | x,y,z. "
            + ExpressionHelp
            + " Возвращает хендл «op_…». help(topic=\"edge-groups\")."
    )]
    public async Task<string> FilletEdge(
        [Description("Радиус, мм")] object radius,
        [Description("Индексы рёбер из list_edges")] int[]? edgeIndices = null,
        [Description("Точки на рёбрах [{x,y,z}, …]")] Point3dInput[]? points = null,
        [Description("X точки на ребре, мм")] double? x = null,
        [Description("Y точки на ребре, мм")] double? y = null,
        [Description("Z точки на ребре, мм")] double? z = null,
        [Description("Имя операции в дереве")] string? name = null
    )
    {
        await session.ConnectAsync();
        // The radius may be a number or an expression; an absent radius does not reach this point
        // because the parameter is required.
        ParameterInput radiusInput = ParameterInputs.Parse(radius, "radius", 0d);
        // Rejects a mix of selectors here. Giving none passes this check, reaches the single-point
        // branch, and fails there in RequirePoint.
        RequireOneEdgeSelector(edgeIndices, points, x, y, z);
        FeatureLinkReport report = new();
        // Indices take this branch, points the next one, and a single point the last.
        // RequireOneEdgeSelector has already rejected any combination of them.
        if (edgeIndices is { Length: > 0 })
        {
            // The reply counts distinct indices, e.g. [3, 3, 5] reads as 2 edges, while the array
            // itself goes to the modeler unchanged.
            string createdByIndex = await modeler.FilletEdgesAsync(edgeIndices, radiusInput, name, report: report);
            return await autoValidation.AnnotateAsync(
                $"Скругление R{radiusInput} создано на {edgeIndices.Distinct().Count()} рёбрах. Хендл операции: {createdByIndex}.{report.Text}"
            );
        }
        // With no points the list is empty and control falls to the single-point branch.
        IReadOnlyList<Point3d> picked = Point3dInputs.Parse(points, "points");
        if (picked.Count > 0)
        {
            // All picked edges are filleted in one operation with the same radius.
            string createdPicked = await modeler.FilletEdgesByPointsAsync(picked, radiusInput, name, report: report);
            return await autoValidation.AnnotateAsync(
                $"Скругление R{radiusInput} создано на {picked.Count} рёбрах (по точкам). Хендл операции: {createdPicked}.{report.Text}"
            );
        }
        (double px, double py, double pz) = RequirePoint(x, y, z, "ребре", "edgeIndices/points");
        // One edge is identified by a point lying on it; all three coordinates are required by the
        // line above.
        string createdId = await modeler.FilletEdgeAsync(px, py, pz, radiusInput, name, report: report);
        return await autoValidation.AnnotateAsync(
            $"Скругление R{radiusInput} создано на ребре в точке ({px}, {py}, {pz}). Хендл операции: {createdId}.{report.Text}"
        );
    }

    [McpServerTool(Name = "chamfer_edge", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Снять фаску катетом distance с рёбер одной операцией. Рёбра — одним из способов: edgeIndices | points | x,y,z. "
            + ExpressionHelp
            + " Возвращает хендл «op_…». help(topic=\"edge-groups\")."
    )]
    public async Task<string> ChamferEdge(
        [Description("Катет, мм")] object distance,
        [Description("Индексы рёбер из list_edges")] int[]? edgeIndices = null,
        [Description("Точки на рёбрах [{x,y,z}, …]")] Point3dInput[]? points = null,
        [Description("X точки на ребре, мм")] double? x = null,
        [Description("Y точки на ребре, мм")] double? y = null,
        [Description("Z точки на ребре, мм")] double? z = null,
        [Description("Имя операции в дереве")] string? name = null
    )
    {
        await session.ConnectAsync();
        // The chamfer leg length; both legs are equal, which is why the reply prints it as d×d.
        ParameterInput distanceInput = ParameterInputs.Parse(distance, "distance", 0d);
        // Same rule as for fillets: one way of choosing edges, mixes refused, none left to
        // RequirePoint.
        RequireOneEdgeSelector(edgeIndices, points, x, y, z);
        FeatureLinkReport report = new();
        // The index branch wins only because no other selector can be present after the check
        // above.
        if (edgeIndices is { Length: > 0 })
        {
            // Distinct indices are counted for the reply; e.g. [7, 7] reports 1 edge.
            string createdByIndex = await modeler.ChamferEdgesAsync(edgeIndices, distanceInput, name, report: report);
            return await autoValidation.AnnotateAsync(
                $"Фаска {distanceInput}×{distanceInput} создана на {edgeIndices.Distinct().Count()} рёбрах. Хендл операции: {createdByIndex}.{report.Text}"
            );
        }
        // An empty or absent points array falls through to the single-point branch.
        IReadOnlyList<Point3d> picked = Point3dInputs.Parse(points, "points");
        if (picked.Count > 0)
        {
            // Every edge found from the points gets one shared chamfer operation.
            string createdPicked = await modeler.ChamferEdgesByPointsAsync(picked, distanceInput, name, report: report);
            return await autoValidation.AnnotateAsync(
                $"Фаска {distanceInput}×{distanceInput} создана на {picked.Count} рёбрах (по точкам). Хендл операции: {createdPicked}.{report.Text}"
            );
        }
        (double px, double py, double pz) = RequirePoint(x, y, z, "ребре", "edgeIndices/points");
        // The coordinates printed in the reply are the ones the caller gave, not the snapped edge
        // point.
        string createdId = await modeler.ChamferEdgeAsync(px, py, pz, distanceInput, name, report: report);
        return await autoValidation.AnnotateAsync(
            $"Фаска {distanceInput}×{distanceInput} создана на ребре в точке ({px}, {py}, {pz}). Хендл операции: {createdId}.{report.Text}"
        );
    }

    [McpServerTool(Name = "shell", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description("Оболочка: открыть грани faceIndices и придать стенкам толщину thickness. Возвращает хендл «op_…».")]
    public async Task<string> Shell(
        [Description("Индексы открываемых граней из list_faces")] int[] faceIndices,
        [Description("Толщина стенки, мм: число или выражение")] object thickness,
        [Description("true — наружу, false — внутрь (габарит сохраняется)")] bool outward = false,
        [Description("Имя операции в дереве")] string? name = null
    )
    {
        // Shell removes the listed faces and gives the remaining walls the thickness;
        // outward=false keeps the overall size.
        await session.ConnectAsync();
        ParameterInput thicknessInput = ParameterInputs.Parse(thickness, "thickness", 0d);
        FeatureLinkReport report = new();
        // faceIndices goes to the modeler as given, duplicates included.
        string createdId = await modeler.ShellAsync(faceIndices, thicknessInput, outward, name, report: report);
        // The reply counts distinct faces and reports 0 when the array is null, e.g. [2, 2, 4]
        // reads as 2 removed faces.
        int removedFaces = faceIndices?.Distinct().Count() ?? 0;
        return await autoValidation.AnnotateAsync(
            $"Оболочка толщиной {thicknessInput} мм создана (удалено граней: {removedFaces}). Хендл операции: {createdId}.{report.Text}"
        );
    }

    [McpServerTool(Name = "rib", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Ребро жёсткости от разомкнутого контура эскиза (на плоскости, пересекающей тело) до тела. Если не строится — переберите side. Возвращает хендл «op_…»."
    )]
    public async Task<string> Rib(
        [Description("Хендл эскиза с разомкнутым контуром. Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")")] object sketchId,
        [Description("Толщина ребра, мм: число или выражение")] object thickness,
        [Description("Куда достраивать ребро до тела: left | right | up | down")] string side = "up",
        [Description("Толщина симметрично плоскости эскиза (false — в одну сторону)")] bool symmetric = true,
        [Description("Уклон стенок, градусы: число или выражение")] object? angle = null,
        [Description("Имя операции в дереве")] string? name = null
    )
    {
        await session.ConnectAsync();
        // Thickness and wall angle may each be a number or an expression; an omitted angle becomes
        // 0, meaning no draft on the rib walls.
        ParameterInput thicknessInput = ParameterInputs.Parse(thickness, "thickness", 0d);
        ParameterInput angleInput = ParameterInputs.Parse(angle, "angle", 0d);
        FeatureLinkReport report = new();
        // The sketch must hold an open contour on a plane that cuts the body.
        string sketch = BuildHandleInputs.Parse(sketchId, "sketchId");
        // The side key is passed as raw text and not parsed here; the reply echoes it as given.
        string createdId = await modeler.RibAsync(sketch, thicknessInput, side, symmetric, angleInput, name, report: report);
        return await autoValidation.AnnotateAsync(
            $"Ребро жёсткости толщиной {thicknessInput} мм создано (side={side}). Хендл операции: {createdId}.{report.Text}"
        );
    }

    [McpServerTool(Name = "sweep", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Кинематическая операция: замкнутый профиль вдоль траектории (разные эскизы; начало траектории — на плоскости профиля). "
            + "Возвращает хендл «op_…». help(topic=\"loft-and-sweep\")."
    )]
    public async Task<string> Sweep(
        [Description("Хендл эскиза-профиля. Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")")] object profileSketchId,
        [Description("Хендл эскиза-траектории. Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")")] object pathSketchId,
        [Description("boss — приклеить к телу | cut — вырезать")] string mode = "boss",
        [Description("Имя операции в дереве")] string? name = null
    )
    {
        await session.ConnectAsync();
        // The mode is parsed before the handles, so a bad mode fails first.
        bool cut = ParseCutMode(mode);
        string profile = BuildHandleInputs.Parse(profileSketchId, "profileSketchId");
        string path = BuildHandleInputs.Parse(pathSketchId, "pathSketchId");
        // Only a cut carries an expectation: it must remove material.
        BuildExpectation? expectation = cut ? new VolumeRemoval() : null;
        // Captured before the build so a cut can be checked for removed material.
        PartBuildState? before = await autoValidation.CaptureAsync(expectation);
        // No FeatureLinkReport is passed for a sweep, so its reply carries no report text.
        string createdId = await modeler.SweepAsync(profile, path, cut, name);
        string act = cut ? "Кинематический вырез" : "Кинематическая операция";
        // The past-tense ending agrees in gender: "вырез создан" for the cut, "операция создана"
        // for the boss.
        return await autoValidation.AnnotateAsync(
            $"{act} создан{(cut ? "" : "а")} (профиль {profile} по траектории {path}). Хендл операции: {createdId}.",
            expectation,
            before
        );
    }

    [McpServerTool(Name = "loft", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Операция по сечениям (loft) по закрытым эскизам; сечения обычно — sketch_create с plane+offset. Возвращает хендл «op_…». help(topic=\"loft-and-sweep\")."
    )]
    public async Task<string> Loft(
        [Description("Хендлы эскизов-сечений, минимум 2, по порядку. Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")")] object[] sketchIds,
        [Description("Замкнуть сечения в кольцо")] bool closed = false,
        [Description("boss — приклеить к телу | cut — вырезать")] string mode = "boss",
        [Description("Имя операции в дереве")] string? name = null
    )
    {
        await session.ConnectAsync();
        bool cut = ParseCutMode(mode);
        // At least two section handles are expected, in order; the parser receives the whole
        // array.
        IReadOnlyList<string> sketches = BuildHandleInputs.ParseMany(sketchIds, "sketchIds");
        // A cut must remove material; an added loft is checked against the envelope of its section boxes.
        BuildExpectation? expectation = cut ? new VolumeRemoval() : await SectionExpectationAsync(sketches, closed);
        // Captured before building because both the removal check and the coverage check compare
        // against it.
        PartBuildState? before = await autoValidation.CaptureAsync(expectation);
        // The sections go to the modeler in the given order, with closed joining the last back to
        // the first.
        string createdId = await modeler.LoftAsync(sketches, closed, cut, name);
        // The reply counts distinct handles with ordinal comparison, so a repeated sketch is
        // counted once.
        int distinct = sketches.Distinct(StringComparer.Ordinal).Count();
        string act = cut ? "Вырез по сечениям" : "Операция по сечениям";
        return await autoValidation.AnnotateAsync(
            $"{act} создан{(cut ? "" : "а")} ({distinct} сечений). Хендл операции: {createdId}.",
            expectation,
            before
        );
    }

    /// <summary>The envelope of the section boxes — <c>null</c> when a section is missing, not flat on one axis, or the sections lie flat on different axes.</summary>
    private async Task<SectionCoverage?> SectionExpectationAsync(IReadOnlyList<string> sketches, bool closed)
    {
        // Returns one box per sketch in input order, with null where a section box could not be
        // obtained.
        IReadOnlyList<BoundingBox?> boxes = await modeler.SectionBoxesAsync(sketches);
        // No sections, or any section without a box, gives no coverage check at all.
        if (boxes.Count == 0 || boxes.Any(b => b is null))
        {
            return null;
        }
        // The height axis is the one axis all sections are flat on; the loft grows along it.
        CoordinateAxis? height = null;
        // The cast is sound here because null boxes were excluded above.
        foreach (BoundingBox box in boxes.Cast<BoundingBox>())
        {
            // A section box flat on no axis, or on more than one (a line or a point), ends the
            // check.
            if (FlatAxis(box) is not { } axis)
            {
                return null;
            }
            // Sections flat on different axes, e.g. one on Z and one on X, leave no common height
            // axis.
            if (height is { } known && known != axis)
            {
                return null;
            }
            height = axis;
        }
        if (height is not { } heightAxis)
        {
            return null;
        }
        // The envelope is the union of the section boxes. E.g. x,y in [0,10] at z=0 and x,y in
        // [2,8] at z=30 give x,y in [0,10] and z in [0,30], with height axis Z.
        BoundingBox envelope = new()
        {
            MinX = boxes.Min(b => b!.MinX),
            MinY = boxes.Min(b => b!.MinY),
            MinZ = boxes.Min(b => b!.MinZ),
            MaxX = boxes.Max(b => b!.MaxX),
            MaxY = boxes.Max(b => b!.MaxY),
            MaxZ = boxes.Max(b => b!.MaxZ),
        };
        // closed is passed on with the envelope so the check knows whether the loft returns to its
        // first section.
        return new SectionCoverage(envelope, heightAxis, closed);
    }

    private static CoordinateAxis? FlatAxis(BoundingBox box)
    {
        // Finds the single axis on which a box has zero size, e.g. SizeX=10, SizeY=10, SizeZ=0
        // gives Z.
        CoordinateAxis? flat = null;
        foreach ((CoordinateAxis axis, double size) in new[]
        {
            (CoordinateAxis.X, box.SizeX),
            (CoordinateAxis.Y, box.SizeY),
            (CoordinateAxis.Z, box.SizeZ),
        })
        {
            // Sizes within 1e-6 of zero count as flat; the absolute value also treats a slightly
            // negative size as flat.
            if (Math.Abs(size) > 1e-6)
            {
                continue;
            }
            if (flat is not null)
            {
                // A second flat axis means the box is not a planar section, so no single axis is
                // returned.
                return null;
            }
            flat = axis;
        }
        // Null when no axis was flat.
        return flat;
    }

    [McpServerTool(Name = "pattern", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Копии операций featureIds: linear — массив вдоль оси axis, circular — вокруг неё (count, step), mirror — зеркальная копия относительно plane (оригинал сохраняется; без featureIds — всё тело). Возвращает хендл «op_…»."
    )]
    public async Task<string> Pattern(
        [Description("linear | circular | mirror")] string kind,
        [Description("Хендлы операций-источников «op_…»; у mirror пусто — всё тело. Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")")] object[]? featureIds = null,
        [Description("Ось: X | Y | Z (linear, circular)")] string? axis = null,
        [Description("Экземпляров всего, включая исходный (>=2): целое или выражение («z»)")] object? count = null,
        [Description("Шаг: мм (linear) или градусы (circular); число или выражение")] object? step = null,
        [Description("Обратное вращение (только circular)")] bool reverse = false,
        [Description("Геометрическое копирование: быстрее, но может не строиться на скруглениях/фасках кривых поверхностей")] bool geometric =
            false,
        [Description("Плоскость симметрии (mirror): XOY | XOZ | YOZ")] string? plane = null,
        [Description("Имя операции в дереве")] string? name = null
    )
    {
        // The kind and its combination of arguments are checked before anything is connected.
        PatternKind parsedKind = PatternKinds.Parse(
            kind,
            featureIds?.Length ?? 0,
            axis,
            count,
            step,
            plane,
            reverse,
            geometric
        );
        // The source handles are parsed before connecting as well.
        IReadOnlyList<string> sources = BuildHandleInputs.ParseMany(featureIds, "featureIds");
        // Mirror needs a plane but no axis, count or step, so it leaves before those are parsed.
        if (parsedKind == PatternKind.Mirror)
        {
            // The plane is parsed before connecting, so a bad plane fails without touching the session.
            BasePlane basePlane = BasePlanes.Parse(plane);
            // The connection is made only after every argument of the mirror has been parsed.
            await session.ConnectAsync();
            // The raw plane text is passed along only to be echoed in the reply.
            return await Mirror(basePlane, plane!, sources, name);
        }
        // Linear and circular both need an axis; the allowed combinations were already checked by
        // PatternKinds.Parse.
        CoordinateAxis parsedAxis = CoordinateAxes.Parse(axis);
        ParameterInput stepInput = ParameterInputs.Parse(step, "step", 0d);
        // Count and step default to 0 when absent; the count includes the original instance.
        ParameterInput countInput = ParameterInputs.Parse(count, "count", 0d);
        FeatureLinkReport report = new();
        // Connecting after parsing means a malformed axis, step or count never opens the session.
        await session.ConnectAsync();
        if (parsedKind == PatternKind.Circular)
        {
            // reverse reaches only the circular pattern; the linear call below has no such
            // argument.
            string createdCircular = await modeler.CircularPatternAsync(sources, parsedAxis, countInput, stepInput, reverse, geometric, name, report: report);
            return await autoValidation.AnnotateAsync(
                $"Круговой массив создан ({countInput} экз. вокруг {axis}, шаг {stepInput}°). Хендл операции: {createdCircular}.{report.Text}"
            );
        }
        // Any kind that is neither mirror nor circular is built as a linear pattern.
        string created = await modeler.LinearPatternAsync(sources, parsedAxis, countInput, stepInput, geometric, name, report: report);
        // The reply echoes the raw axis text and puts the step in millimetres.
        return await autoValidation.AnnotateAsync(
            $"Линейный массив создан ({countInput} экз. вдоль {axis}, шаг {stepInput} мм). Хендл операции: {created}.{report.Text}"
        );
    }

    private async Task<string> Mirror(BasePlane basePlane, string plane, IReadOnlyList<string> sources, string? name)
    {
        // Source operations given: only they are mirrored and the originals stay.
        if (sources.Count > 0)
        {
            string id = await modeler.MirrorOperationAsync(sources, basePlane, name);
            return await autoValidation.AnnotateAsync(
                $"Зеркальная копия операций создана (плоскость {plane}). Хендл операции: {id}."
            );
        }
        // No sources: the whole body is mirrored about the base plane.
        string bodyId = await modeler.MirrorBodyAsync(basePlane, name);
        return await autoValidation.AnnotateAsync($"Тело зеркально отражено (плоскость {plane}). Хендл операции: {bodyId}.");
    }

    [McpServerTool(Name = "hole", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Отверстие без эскиза; направление в тело подбирается само. Центр — одним из способов: points (серия одинаковых отверстий, не транзакционна) | faceIndex (центр грани) | x,y,z. "
            + ExpressionHelp
            + " Возвращает хендл «op_…» на каждое отверстие. help(topic=\"holes\")."
    )]
    public async Task<string> Hole(
        [Description("Диаметр, мм (у conic — у дна)")] object diameter,
        [Description("simple | counterbore | countersink | conic")] string type = "simple",
        [Description("Центры серии [{x,y,z}, …]")] Point3dInput[]? points = null,
        [Description("Индекс грани из list_faces")] int? faceIndex = null,
        [Description("X центра на грани, мм")] double? x = null,
        [Description("Y центра на грани, мм")] double? y = null,
        [Description("Z центра на грани, мм")] double? z = null,
        [Description("Глубина, мм (не при throughAll; у counterbore > spotfaceDepth)")] object? depth = null,
        [Description("Сквозное")] bool throughAll = false,
        [Description("Диаметр цековки, мм (> diameter), counterbore")] object? spotfaceDiameter = null,
        [Description("Глубина цековки, мм, counterbore")] object? spotfaceDepth = null,
        [Description("Диаметр зенковки, мм (> diameter), countersink")] object? sinkDiameter = null,
        [Description("Угол зенковки, градусы (0..180, обычно 90), countersink")] object? sinkAngle = null,
        [Description("Угол конуса, градусы (0..180), conic")] object? conicAngle = null,
        [Description("Имя операции в дереве")] string? name = null
    )
    {
        await session.ConnectAsync();
        // A null type means simple; the key is trimmed and lower-cased, so " Counterbore " matches
        // "counterbore".
        string kind = (type ?? "simple").Trim().ToLowerInvariant();
        (IReadOnlyList<Point3d> centers, string where) = await ResolveHoleCentersAsync(points, faceIndex, x, y, z);
        // The plural wording is used only when the series has more than one centre.
        string what = centers.Count > 1 ? $"Отверстий создано: {centers.Count}" : "Отверстие создано";
        ParameterInput diameterInput = ParameterInputs.Parse(diameter, "diameter", 0d);
        // An omitted depth becomes 0; with throughAll the reply says "сквозное" and shows no
        // depth.
        ParameterInput depthInput = ParameterInputs.Parse(depth, "depth", 0d);
        string how = throughAll ? "сквозное" : $"глухое на {depthInput} мм";
        FeatureLinkReport report = new();
        IReadOnlyList<string> ids;
        // Extra parameters are checked inside each case, after the centres have been resolved, so
        // a face lookup runs before a missing-parameter error.
        switch (kind)
        {
            case "simple":
                // HoleService builds one hole per centre and returns their ids in centre order for
                // HandlesText.
                ids = await holes.HoleAsync(centers, diameterInput, depthInput, throughAll, name, report: report);
                return await autoValidation.AnnotateAsync(
                    $"{what}: Ø{diameterInput} ({how}) {where}. {HandlesText(ids)}{report.Text}"
                );
            case "counterbore":
                // Both counterbore sizes are mandatory; a missing one throws with the type and the
                // parameter named.
                ParameterInput spotD = RequiredInput(spotfaceDiameter, "spotfaceDiameter", kind);
                ParameterInput spotH = RequiredInput(spotfaceDepth, "spotfaceDepth", kind);
                ids = await holes.CounterboreHoleAsync(centers, diameterInput, depthInput, throughAll, spotD, spotH, name, report: report);
                return await autoValidation.AnnotateAsync(
                    $"{what}: с цековкой Ø{diameterInput} (цековка Ø{spotD}×{spotH}, {how}) {where}. {HandlesText(ids)}{report.Text}"
                );
            case "countersink":
                // A countersink needs its diameter and angle; they go to the service unresolved.
                ParameterInput sinkD = RequiredInput(sinkDiameter, "sinkDiameter", kind);
                ParameterInput sinkA = RequiredInput(sinkAngle, "sinkAngle", kind);
                ids = await holes.CountersinkHoleAsync(centers, diameterInput, depthInput, throughAll, sinkD, sinkA, name, report: report);
                return await autoValidation.AnnotateAsync(
                    $"{what}: с зенковкой Ø{diameterInput} (зенковка Ø{sinkD}, угол {sinkA}°, {how}) {where}. {HandlesText(ids)}{report.Text}"
                );
            case "conic":
                // A conic hole needs its cone angle, and diameter is the diameter at the bottom.
                ParameterInput conicA = RequiredInput(conicAngle, "conicAngle", kind);
                ids = await holes.ConicHoleAsync(centers, diameterInput, depthInput, throughAll, conicA, name, report: report);
                return await autoValidation.AnnotateAsync(
                    $"{what}: коническое Ø{diameterInput} (угол {conicA}°, {how}) {where}. {HandlesText(ids)}{report.Text}"
                );
            default:
                // Reached for any other key, after the connection and the centre lookup have
                // already happened.
                throw new ArgumentException($"Неизвестный тип отверстия '{type}'. Допустимо: simple | counterbore | countersink | conic.");
        }
    }

    [McpServerTool(Name = "draft", ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Description(
        "Уклон граней faceIndices вокруг линии их пересечения с нейтральной плоскостью (сечение в ней не меняется; грани обязаны её пересекать). Возвращает хендл «op_…»."
    )]
    public async Task<string> Draft(
        [Description("Индексы граней из list_faces")] int[] faceIndices,
        [Description("Нейтральная плоскость: XOY | XOZ | YOZ")] string neutralPlane,
        [Description("Угол, градусы (0 < angle < 90): число или выражение")] object angle,
        [Description("true — расширение, false — сужение")] bool outward = false,
        [Description("Имя операции в дереве")] string? name = null
    )
    {
        await session.ConnectAsync();
        ParameterInput angleInput = ParameterInputs.Parse(angle, "angle", 0d);
        FeatureLinkReport report = new();
        // The neutral plane is parsed after connecting, so a bad plane name fails with the session
        // already open.
        string createdId = await modeler.DraftAsync(faceIndices, BasePlanes.Parse(neutralPlane), angleInput, outward, name, report: report);
        // The reply counts distinct faces; a null array reads as 0.
        int draftedFaces = faceIndices?.Distinct().Count() ?? 0;
        return await autoValidation.AnnotateAsync(
            $"Уклон {angleInput}° создан на {draftedFaces} гранях (нейтральная плоскость {neutralPlane}). Хендл операции: {createdId}.{report.Text}"
        );
    }

    [McpServerTool(Name = "feature_delete", ReadOnly = false, Destructive = true, OpenWorld = false)]
    [Description(
        "Удалить операции или эскизы: хендлами (id/ids) либо индексами узлов дерева (featureIndex/featureIndices), не смешивая. "
            + "Ловушка: удаление каскадное — с эскизом уходят операции на нём. help(topic=\"build-handles\")."
    )]
    public async Task<string> FeatureDelete(
        [Description("Хендл эскиза или операции. Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")")] object? id = null,
        [Description("Несколько хендлов")] object[]? ids = null,
        [Description("Индекс узла из describe_model(sections=tree)")] int? featureIndex = null,
        [Description("Несколько индексов узлов")] int[]? featureIndices = null
    )
    {
        await session.ConnectAsync();
        // Merges featureIndices with featureIndex and removes duplicates, e.g. [4, 2, 4] plus 2
        // gives [4, 2].
        int[] byIndex = [.. (featureIndices ?? []).Concat(featureIndex is { } i ? new[] { i } : []).Distinct()];
        // An absent id gives null; a value that is not a handle is rejected by the parser.
        string? handle = BuildHandleInputs.ParseOptional(id, "id");
        // Handles from ids and id are merged and deduplicated by ordinal comparison, so the same
        // handle passed twice is deleted once.
        string[] byId =
        [
            .. BuildHandleInputs.ParseMany(ids, "ids")
                .Concat(handle is null ? Array.Empty<string>() : new[] { handle })
                .Distinct(StringComparer.Ordinal),
        ];
        // Handles and tree indices cannot be combined in one call: a cascade from one deletion
        // would shift the tree numbering the other relies on.
        if (byIndex.Length != 0 && byId.Length != 0)
        {
            throw new ArgumentException(
                "Смешивать адресацию нельзя: хендлы и индексы узлов дерева указывают на объекты разными системами координат, "
                    + "и каскад одного удаления сдвигает нумерацию другого. Сделайте два вызова."
            );
        }
        if (byIndex.Length != 0)
        {
            // Deletes by tree index; Deleted counts successes and Lines holds one line of outcome
            // per index.
            BatchDeleteResult removed = await modeler.DeleteByTreeIndexAsync(byIndex);
            // Reports successes out of requested indices, and warns about stale handles only when
            // something was actually deleted.
            return await autoValidation.AnnotateAsync(
                $"Удалено узлов: {removed.Deleted} из {byIndex.Length}.\n{string.Join("\n", removed.Lines.Select(r => "  " + r))}"
                    + (removed.Deleted > 0
                        ? "\nХендлы сессии могли устареть: каскад сносит и то, что ими адресовано."
                        : "")
            );
        }
        // Both lists are empty, so there is nothing to delete.
        if (byId.Length == 0)
        {
            throw new ArgumentException(
                $"Не задано, что удалять: передайте хендл в id/ids либо индекс узла дерева в featureIndex/featureIndices. "
                    + "Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")"
            );
        }
        // A single handle goes through DeleteAsync, whose result is the node's name used in the
        // reply.
        if (byId.Length == 1)
        {
            string name = await modeler.DeleteAsync(byId[0]);
            return await autoValidation.AnnotateAsync($"{name} удалена из дерева.");
        }
        // Several handles are deleted as a batch, each with its own outcome line.
        BatchDeleteResult result = await modeler.DeleteManyAsync(byId);
        // All handled means all deleted gives "Удалено объектов: 3"; 3 handled with 2 deleted
        // gives "Обработано хендлов: 3, удалено: 2".
        string summary =
            result.Deleted == result.Lines.Count
                ? $"Удалено объектов: {result.Deleted}"
                : $"Обработано хендлов: {result.Lines.Count}, удалено: {result.Deleted}";
        return await autoValidation.AnnotateAsync(summary + "\n" + string.Join("\n", result.Lines.Select(r => "  " + r)));
    }

    [McpServerTool(Name = "feature_suppress", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description(
        "Исключить операции из расчёта (suppressed=true) или вернуть (false): узел остаётся в дереве, геометрия считается без него. "
            + "Адрес — хендлы id/ids либо индексы узлов featureIndex/featureIndices, не смешивая. Флаг переживает сохранение. "
            + "Ловушка: зависимые операции без исключённой могут не построиться. help(topic=\"feature-suppress\")."
    )]
    public async Task<string> FeatureSuppress(
        [Description("true — исключить из расчёта, false — вернуть")] bool suppressed = true,
        [Description("Хендл эскиза или операции. Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")")] object? id = null,
        [Description("Несколько хендлов")] object[]? ids = null,
        [Description("Индекс узла из describe_model(sections=tree)")] int? featureIndex = null,
        [Description("Несколько индексов узлов")] int[]? featureIndices = null
    )
    {
        await session.ConnectAsync();
        // Same merging and deduplication of tree indices as in feature_delete.
        int[] byIndex = [.. (featureIndices ?? []).Concat(featureIndex is { } i ? new[] { i } : []).Distinct()];
        string? handle = BuildHandleInputs.ParseOptional(id, "id");
        // Handles from ids and id are merged and deduplicated by ordinal comparison.
        string[] batch =
        [
            .. BuildHandleInputs.ParseMany(ids, "ids")
                .Concat(handle is null ? Array.Empty<string>() : new[] { handle })
                .Distinct(StringComparer.Ordinal),
        ];
        // Both the handle list and the index list go to SuppressAsync in one call, with the same
        // flag for all.
        FeatureSuppressResult result = await modeler.SuppressAsync(batch, byIndex, suppressed);
        string action = suppressed ? "Исключено из расчёта" : "Возвращено в расчёт";
        // The total is the sum of both list lengths, e.g. 2 handles and 1 index give "из 3".
        return await autoValidation.AnnotateAsync(
            $"{action}: {result.Changed} из {batch.Length + byIndex.Length}.\n{string.Join("\n", result.Lines.Select(r => "  " + r))}"
        );
    }

    [McpServerTool(Name = "feature_rename", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description(
        "Переименовать операцию или эскиз: хендлом id либо индексом узла featureIndex. "
            + "Ловушка: имя живёт до конца сессии, после сохранения и переоткрытия вернётся старое — называйте сразу через name при создании. help(topic=\"feature-rename\")."
    )]
    public async Task<string> FeatureRename(
        [Description("Новое имя узла")] string name,
        [Description("Хендл эскиза или операции. Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")")] object? id = null,
        [Description("Индекс узла из describe_model(sections=tree)")] int? featureIndex = null
    )
    {
        await session.ConnectAsync();
        string? handle = BuildHandleInputs.ParseOptional(id, "id");
        // Handle and index address the node in different ways and cannot be cross-checked, so
        // giving both is refused.
        if (handle is not null && featureIndex is not null)
        {
            throw new ArgumentException(
                "Смешивать адресацию нельзя: укажите либо хендл id, либо индекс узла featureIndex. "
                    + "Они адресуют разными системами, и совпадение проверить нечем."
            );
        }
        // Neither address is given, so the tool does not know which node to rename.
        if (handle is null && featureIndex is null)
        {
            throw new ArgumentException(
                $"Не задано, что переименовывать: передайте хендл в id либо индекс узла дерева в featureIndex. "
                    + "Непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\")"
            );
        }
        // Renaming by handle takes precedence only because both cannot be set after the checks
        // above.
        FeatureRenameResult result =
            handle is not null
                ? await modeler.RenameAsync(handle, name)
                : await modeler.RenameByTreeIndexAsync(featureIndex!.Value, name);
        // Fully qualified because inside this class the bare name FeatureRename would resolve to
        // the tool method, not the type. The reply is not passed through AutoValidation.
        return Kompas.Mcp.Core.Modeling.FeatureRename.SuccessText(result);
    }

    [McpServerTool(Name = "rebuild", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description("Перестроить активный документ. Нужен перед чтением МЦХ после правок переменных/геометрии.")]
    public async Task<string> Rebuild()
    {
        await session.ConnectAsync();
        // Rebuilds the active document so values read after edits to variables or geometry are up
        // to date.
        await modeler.RebuildAsync();
        return await autoValidation.AnnotateAsync("Документ перестроен.");
    }

    /// <summary>
    /// Any mode other than boss, add or cut throws, naming the accepted values; EnumInput.Key
    /// produces the key that is matched.
    /// </summary>
    private static bool ParseCutMode(string? mode) =>
        (mode is null ? "boss" : EnumInput.Key(mode, "mode")) switch
        {
            "boss" or "add" => false,
            "cut" => true,
            _ => throw new ArgumentException($"Неизвестный режим '{mode}'. Допустимо: boss (добавить материал) | cut (вырезать).")
        };

    /// <summary>Edge targeting takes exactly one way: indices of the list, points, or one point — no priority between them.</summary>
    private static void RequireOneEdgeSelector(int[]? edgeIndices, Point3dInput[]? points, double? x, double? y, double? z)
    {
        // Collects every selector actually given so the refusal can list them all.
        List<string> chosen = [];
        // An empty array does not count as a selector, so edgeIndices=[] plus x,y,z is accepted.
        if (edgeIndices is { Length: > 0 })
        {
            chosen.Add("edgeIndices");
        }
        if (points is { Length: > 0 })
        {
            chosen.Add("points");
        }
        // Any one coordinate counts as the point selector; a partial point is rejected later by
        // RequirePoint.
        if (x is not null || y is not null || z is not null)
        {
            chosen.Add("x,y,z");
        }
        // E.g. edgeIndices=[1] and x=5 fail with "edgeIndices + x,y,z". Zero selectors pass here.
        if (chosen.Count > 1)
        {
            throw new ArgumentException(
                $"Рёбра заданы сразу несколькими способами ({string.Join(" + ", chosen)}): оставьте один."
            );
        }
    }

    /// <summary>A target needs every one of its coordinates — a partial point is a mistake to name, not to guess.</summary>
    private static (double x, double y, double z) RequirePoint(double? x, double? y, double? z, string on, string indexParam) =>
        x is { } px && y is { } py && z is { } pz
            ? (px, py, pz)
            : throw new ArgumentException($"Не задан объект: передайте {indexParam} (надёжнее) либо все три координаты точки на {on}: x, y, z.");

    /// <summary>The centre of the face given by index, otherwise the explicit point.</summary>
    private async Task<(double x, double y, double z)> ResolveFacePointAsync(int? faceIndex, double? x, double? y, double? z)
    {
        if (faceIndex is { } faceIdx)
            return await inspection.FaceCenterPointAsync(faceIdx);

        return RequirePoint(x, y, z, "грани", "faceIndex");
    }

    /// <summary>The hole centres and the phrase that says where they are.</summary>
    private async Task<(IReadOnlyList<Point3d> centers, string where)> ResolveHoleCentersAsync(
        Point3dInput[]? points,
        int? faceIndex,
        double? x,
        double? y,
        double? z
    )
    {
        // An absent or empty array gives an empty series.
        IReadOnlyList<Point3d> series = Point3dInputs.Parse(points, "points");
        // One way, or a refusal that lists the three: a series, a face, or a point — never a tie
        // broken by who comes first.
        TargetSelection.RequireOne(
            (series.Count > 0, "points (серия точек-центров)"),
            (faceIndex is not null, "faceIndex (центр грани из list_faces)"),
            (x is not null || y is not null || z is not null, "x,y,z (одна точка на грани)")
        );
        // The series is returned as parsed and listed point by point in the reply.
        if (series.Count > 0)
        {
            return (series, $"в точках {string.Join(", ", series.Select(p => $"({p.X}, {p.Y}, {p.Z})"))}");
        }
        // The face centre comes from model inspection, so the index must refer to the current face
        // list.
        if (faceIndex is { } fi)
        {
            (double cx, double cy, double cz) = await inspection.FaceCenterPointAsync(fi);
            // A face index yields a single centre and the reply names the face index.
            return ([new Point3d(cx, cy, cz)], $"в центре грани [{fi}]");
        }
        (double sx, double sy, double sz) = RequirePoint(x, y, z, "грани", "points/faceIndex");
        // One explicit centre; RequirePoint has already made sure all three coordinates are
        // present.
        return ([new Point3d(sx, sy, sz)], $"в точке ({sx}, {sy}, {sz})");
    }

    /// <summary>
    /// Returns the parsed value when given; otherwise throws naming the hole type and the missing
    /// parameter, e.g. "type=conic требует параметр conicAngle".
    /// </summary>
    private static ParameterInput RequiredInput(object? raw, string name, string kind) =>
        Optional(raw, name) is { } input ? input : throw new ArgumentException($"type={kind} требует параметр {name}.");
}
