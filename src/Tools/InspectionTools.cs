/*
 * Provides three read-only tools that inspect and measure the document already open, without
 * editing or rebuilding it. Each tool parses its arguments first, then awaits
 * KompasSession.ConnectAsync, then calls one injected service. It returns text together with JSON
 * through ToolAnswer.Structured. DescribeModel splits the requested sections three ways: selection
 * goes to SelectionService, appearance goes to AppearanceService, and everything else goes to
 * ModelInspectionService. It merges the answers into one text block and one JSON object. Because
 * parsing comes before ConnectAsync, any argument errors raised by the parse helpers or by
 * DescribeModel's own checks come before a connection is attempted.
 */
using System.ComponentModel;
using System.Text.Json.Nodes;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Appearance;
using Kompas.Mcp.Core.Query;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>Углублённый осмотр и измерения уже открытого документа: без правки модели и без пересборки.</summary>
[McpServerToolType]
public sealed class InspectionTools
{
    /// <summary>Разделы, которые не возвращаются в ответе о компоненте сборки.</summary>
    private const InspectionText.ModelSections AssemblyOnlySections =
        InspectionText.ModelSections.Components | InspectionText.ModelSections.Mates | InspectionText.ModelSections.Embodiments;

    /// <summary>
    /// Every tool awaits this session's ConnectAsync before touching any of the services below.
    /// </summary>
    private readonly KompasSession _session;
    private readonly ModelInspectionService _inspection;
    private readonly SectionService _sections;
    private readonly SelectionService _selection;
    private readonly AppearanceService _appearance;

    public InspectionTools(
        KompasSession session,
        ModelInspectionService inspection,
        SectionService sections,
        SelectionService selection,
        AppearanceService appearance)
    {
        _session = session;
        _inspection = inspection;
        _sections = sections;
        _selection = selection;
        _appearance = appearance;
    }

    [McpServerTool(Name = "describe_model", ReadOnly = true, OpenWorld = false),
     Description(
         "Осмотр активной детали или сборки одним вызовом; читаются только запрошенные разделы: box — габарит; "
         + "mass — объём, масса, площадь, центр масс; bodies — тела с индексами; topology — грани и "
         + "рёбра по типам; tree — дерево с параметрами; variables — переменные; errors — узлы в ошибке "
         + "(только вместе с bodies и mass: деталь может расколоться); components — компоненты с origin и "
         + "rx/ry/rz; mates — сопряжения с индексами; embodiments — исполнения, габарит и масса каждого "
         + "(прочие разделы — о ТЕКУЩЕМ); selection — что выделил человек в окне; appearance — цвета (оба в «все» не входят). "
         + "Не перестраивает: needsRebuild значит, что числа до правок — help(topic=\"model-inspection\").")]
    public async Task<CallToolResult> DescribeModel(
        [Description("Разделы через запятую; пусто — все")] string? sections = null,
        [Description("Индекс компонента сборки — его паспорт (box и bodies[].box в разных СК); пусто — документ")] int? component = null)
    {
        // The parsed value is a flag set. The checks below only look at the Selection and
        // Appearance flags.
        InspectionText.ModelSections requested = InspectionText.ParseSections(sections);
        // Selection and appearance are read from the active document only, so combining either
        // with component is rejected before connecting.
        if (component != null && requested.HasFlag(InspectionText.ModelSections.Selection))
        {
            throw new ArgumentException("sections=selection читается у активного документа — без component.");
        }

        if (component != null && requested.HasFlag(InspectionText.ModelSections.Appearance))
        {
            throw new ArgumentException("sections=appearance читается у активного документа — без component "
                                        + "(цвета компонентов перечислены в appearance самой сборки).");
        }
        await _session.ConnectAsync();
        bool wantsSelection = requested.HasFlag(InspectionText.ModelSections.Selection);
        bool wantsAppearance = requested.HasFlag(InspectionText.ModelSections.Appearance);
        // Clears the Selection and Appearance flags so model holds only sections for the
        // inspection service. If only selection or appearance was asked for, model is 0 and
        // DescribeModelAsync is never called.
        InspectionText.ModelSections model = requested
                                             & ~(InspectionText.ModelSections.Selection | InspectionText.ModelSections.Appearance);
        // Selection and appearance are read before the model description. Each is read only if its
        // flag was requested, and stays null otherwise.
        SelectionSnapshot? selection = wantsSelection ? await _selection.ReadAsync() : null;
        ModelAppearance? appearance = wantsAppearance ? await _appearance.ReadAsync() : null;
        var lines = new List<string>();
        // Starts empty and is replaced by the model JSON when model sections exist. Selection and
        // appearance are then added as extra keys on whichever object is current.
        var node = new JsonObject();
        if (model != 0)
        {
            ModelDescription description = await _inspection.DescribeModelAsync(model, component);
            // For a component, the JSON drops the components, mates and embodiments sections,
            // while the text still renders the full model set. With sections "box,mates" and
            // component=2, the text gets Box|Mates and the JSON gets Box only.
            InspectionText.ModelSections echoed = component == null
                ? model
                : model & ~AssemblyOnlySections;
            lines.Add(InspectionText.Render(description, model));
            node = InspectionJson.Model(description, echoed);
        }

        if (selection != null)
        {
            lines.Add(InspectionText.RenderSelection(selection));
            node["selection"] = InspectionJson.Selection(selection);
        }

        if (appearance != null)
        {
            lines.Add(AppearanceText.RenderModel(appearance));
            node["appearance"] = AppearanceText.Json(appearance);
        }

        // Text parts are joined by newlines in the order model, selection, appearance, matching
        // the keys added to node.
        return ToolAnswer.Structured(string.Join("\n", lines), node);
    }

    [McpServerTool(Name = "measure", ReadOnly = true, OpenWorld = false),
     Description(
         "Минимальное расстояние и угол между двумя объектами, плюс две ближайшие точки. "
         + "Объект — индексом (надёжнее) или мировой точкой (face, body); edge/vertex — только индексом; "
         + "origin/axis_*/plane_* — без индекса и точки. 0 не отличает касание от взаимопроникновения "
         + "(assembly_check_interference). В сборке индексы — из list_faces(component=N) "
         + "с тем же N в componentIndex — help(topic=\"measuring\").")]
    public async Task<CallToolResult> Measure(
        [Description("face | edge | vertex | body | origin | axis_x | axis_y | axis_z | plane_xy | plane_xz | plane_yz")] string kind1,
        [Description("Тип второго объекта (те же значения)")] string kind2,
        [Description("Индекс из list_faces/list_edges/describe_model(sections=bodies)")] int? index1 = null,
        [Description("Индекс второго объекта")] int? index2 = null,
        [Description("X точки 1, мм")] double? x1 = null,
        [Description("Y точки 1, мм")] double? y1 = null,
        [Description("Z точки 1, мм")] double? z1 = null,
        [Description("X точки 2, мм")] double? x2 = null,
        [Description("Y точки 2, мм")] double? y2 = null,
        [Description("Z точки 2, мм")] double? z2 = null,
        [Description("Компонент объекта 1 (sections=components)")] int? componentIndex1 = null,
        [Description("Компонент объекта 2")] int? componentIndex2 = null)
    {
        // The labels "1" and "2" tell MeasureTarget.Parse which numbered argument set it is
        // reading. Both targets are built before connecting.
        var first = MeasureTarget.Parse(kind1, index1, x1, y1, z1, "1", componentIndex1);
        var second = MeasureTarget.Parse(kind2, index2, x2, y2, z2, "2", componentIndex2);
        await _session.ConnectAsync();
        // The result goes to MeasureText for the text. For the JSON, each target's Describe output
        // is passed to InspectionJson alongside it.
        MeasureResult result = await _inspection.MeasureAsync(first, second);
        return ToolAnswer.Structured(
            MeasureText.Render(first, second, result),
            InspectionJson.Measurement(result, first.Describe(), second.Describe()));
    }

    [McpServerTool(Name = "measure_section", ReadOnly = true, OpenWorld = false),
     Description(
         "Сечение тела плоскостью, параллельной базовой: площадь (мм²), центр тяжести, габарит, центральные "
         + "моменты инерции (мм⁴) и сопротивления (мм³). Плоскость на крайней грани даёт вырожденный ответ — "
         + "сместите на 0.001 мм; help(topic=\"section-properties\").")]
    public async Task<CallToolResult> MeasureSection(
        [Description("XOY (z = offset) | XOZ (y = offset) | YOZ (x = offset)")] string plane,
        [Description("Мировая координата плоскости, мм (не как у split_solid_by_plane)")] double offset = 0.0,
        [Description("Индекс тела (describe_model sections=bodies); пусто — все твёрдые, сечения складываются")] int? bodyIndex = null)
    {
        // The plane name, offset and optional body index are combined into a SectionRequest before
        // connecting. A null bodyIndex is passed on unchanged.
        SectionRequest request = SectionRequest.Parse(plane, offset, bodyIndex);
        await _session.ConnectAsync();
        // The same SectionResult feeds both the text render and the JSON, so the two answers
        // describe one measurement.
        SectionResult result = await _sections.MeasureAsync(request);
        return ToolAnswer.Structured(SectionText.Render(result), InspectionJson.Section(result));
    }
}
