/*
 * Exposes two read-only MCP tools that list or describe the faces and edges of the active model,
 * so that later operations can address them by index. Each tool first connects the shared
 * KompasSession. With an index it asks ModelInspectionService for that one element in detail;
 * without one it builds a filter and asks QueryService for a list. Answers go through
 * ToolAnswer.Structured as text plus JSON, and a list longer than 60 entries is cut down to type
 * counts and indices. Static helpers append the optional text fragments and format numbers with
 * the invariant culture.
 */
using System.ComponentModel;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Query;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>
/// Адресация геометрии: грани и рёбра детали, координаты — глобальные Компаса
/// (в сборке — локальные компонента).
/// </summary>
[McpServerToolType]
public sealed class QueryTools
{
    /// <summary>
    /// Shared session; both tools call ConnectAsync on it before any query or inspection call.
    /// </summary>
    private readonly KompasSession session;
    private readonly QueryService query;
    private readonly ModelInspectionService inspection;
    /// <summary>
    /// Used both as the text note and as the JSON note when a face list is too long to show
    /// details, so the two outputs match.
    /// </summary>
    private const string DetailsHiddenFaces = "подробности скрыты — сузьте отбор, чтобы увидеть площади, нормали и центры";
    private const string DetailsHiddenEdges = "подробности скрыты — сузьте отбор, чтобы увидеть длины и концы";

    /// <summary>
    /// Only stores the three injected services; no connection is made here.
    /// </summary>
    public QueryTools(KompasSession session, QueryService query, ModelInspectionService inspection)
    {
        this.session = session;
        this.query = query;
        this.inspection = inspection;
    }

    [McpServerTool(Name = "list_faces", ReadOnly = true, OpenWorld = false)]
    [Description("Грани активной детали для адресации: индекс, тип, площадь, нормаль, центр, pointOnFace; у тел вращения — radius и axis (ею проверяют, не уехало ли отверстие — help(topic=\"cylinder-axis\")). Точкой подставляйте pointOnFace, не center. Фильтры сужают список. В сборке нужен component, координаты локальные — help(topic=\"face-addressing\").")]
    public async Task<ModelContextProtocol.Protocol.CallToolResult> ListFaces(
        [Description("Индекс грани — подробно (плюс число рёбер); пусто — список")] int? index = null,
        [Description("plane | cylinder | cone | sphere | torus | nurbs")] string? type = null,
        [Description("Наименьшая площадь, мм²")] double? minArea = null,
        [Description("Нормаль: X|-X|Y|-Y|Z|-Z или «0,0,-1»")] string? normal = null,
        [Description("Допуск нормали, град")] double normalTolerance = 15,
        [Description("Окно по центру грани: X от, мм")] double? minX = null,
        [Description("X до, мм")] double? maxX = null,
        [Description("Y от, мм")] double? minY = null,
        [Description("Y до, мм")] double? maxY = null,
        [Description("Z от, мм")] double? minZ = null,
        [Description("Z до, мм")] double? maxZ = null,
        [Description("Индекс компонента сборки (sections=components)")] int? component = null)
    {
        // Must come before the inspection or query call, since both read the model through the
        // session.
        await this.session.ConnectAsync();
        // A given index takes priority: every filter argument is then ignored and a single
        // detailed face is returned.
        if (index is { } one)
        {
            FaceDetail face = await this.inspection.DescribeFaceAsync(one, component);
            string text = InspectionText.FaceSummary(face);
            if (face.Radius is { } r) text += Inv($", радиус {r:F2} мм");
            if (face.Normal is { } nn) text += Inv($", нормаль ({nn.X:F3}, {nn.Y:F3}, {nn.Z:F3})");
            if (face.Center is { } c) text += Inv($", центр ({c.X:F2}, {c.Y:F2}, {c.Z:F2})");
            // AxisText and PointOnFaceText return an empty string when there is nothing to add, so
            // they can be appended without checks.
            text += AxisText(face.Axis);
            text += PointOnFaceText(face.PointOnFace, face.Center);
            return ToolAnswer.Structured(text, InspectionJson.Face(face));
        }
        FaceFilter filter = new()
        {
            Type = type, MinArea = minArea, Normal = FaceNormals.Parse(normal),
            NormalTolerance = normalTolerance,
            MinX = minX, MaxX = maxX, MinY = minY, MaxY = maxY, MinZ = minZ, MaxZ = maxZ,
        };
        // The same limit is passed to the service and checked again below. Details are hidden only
        // when the returned list holds more than 60 faces.
        const int FaceLimit = 60;
        IReadOnlyList<FaceInfo> faces = await this.query.ListFacesAsync(filter, FaceLimit, component);
        if (faces.Count == 0)
        {
            // An empty result with no filter criteria points to an empty model or a missing
            // component. With criteria, it suggests loosening them.
            string hint = filter.IsEmpty
                ? EmptyGeometryHint("Граней", component)
                : "Под отбор не попала ни одна грань — ослабьте критерии (normalTolerance, minArea, окно).";
            return ToolAnswer.Structured(hint, InspectionJson.Faces(faces, true, hint));
        }
        // Groups by type and puts the largest group first: four faces of one type and two of
        // another give that type with 4, then the other with 2.
        string breakdown = string.Join(", ", faces.GroupBy(f => f.Type)
            .OrderByDescending(g => g.Count()).Select(g => $"{g.Key} {g.Count()}"));
        string head = (filter.IsEmpty ? $"Граней: {faces.Count}" : $"Граней под отбор: {faces.Count}") + $" ({breakdown})";
        string indices = "индексы: " + string.Join(",", faces.Select(f => f.Index));
        // Over the limit, the text keeps only the header and the full index list, and the JSON is
        // built with the details flag set to false.
        if (faces.Count > FaceLimit)
        {
            string excess = $"{head}\n{indices}\n({DetailsHiddenFaces})";
            return ToolAnswer.Structured(excess, InspectionJson.Faces(faces, false, DetailsHiddenFaces));
        }
        IEnumerable<string> lines = faces.Select(f =>
        {
            // Radius, normal and center are appended only when present, so a plane face line has
            // no radius part.
            string line = Inv($"  [{f.Index}] {f.Type}, площадь {f.Area:F2} мм²");
            if (f.Radius is { } r) line += Inv($", радиус {r:F2} мм");
            if (f.Normal is { } n) line += Inv($", нормаль ({n.X:F3}, {n.Y:F3}, {n.Z:F3})");
            if (f.Center is { } c) line += Inv($", центр ({c.X:F2}, {c.Y:F2}, {c.Z:F2})");
            line += AxisText(f.Axis);
            return line + PointOnFaceText(f.PointOnFace, f.Center);
        });
        return ToolAnswer.Structured(head + "\n" + indices + "\n" + string.Join("\n", lines),
            InspectionJson.Faces(faces, true));
    }

    [McpServerTool(Name = "list_edges", ReadOnly = true, OpenWorld = false)]
    [Description("Рёбра активной детали для адресации (fillet_edge, chamfer_edge): индекс, тип, длина, концы. Окно оставляет рёбра, оба конца которых в нём. В сборке нужен component, координаты локальные — help(topic=\"face-addressing\").")]
    public async Task<ModelContextProtocol.Protocol.CallToolResult> ListEdges(
        [Description("Индекс ребра — подробно (смежные грани, вершины); пусто — список")] int? index = null,
        [Description("line | circle | arc | ellipse | ellipse_arc | nurbs")] string? type = null,
        [Description("Выпуклость: convex | concave | smooth (угол между гранями — в ответе)")] string? convexity = null,
        [Description("Только рёбра грани (индекс из list_faces)")] int? faceIndex = null,
        [Description("Окно: X от, мм")] double? minX = null,
        [Description("X до, мм")] double? maxX = null,
        [Description("Y от, мм")] double? minY = null,
        [Description("Y до, мм")] double? maxY = null,
        [Description("Z от, мм")] double? minZ = null,
        [Description("Z до, мм")] double? maxZ = null,
        [Description("Индекс компонента сборки (sections=components)")] int? component = null)
    {
        await this.session.ConnectAsync();
        // As with faces, an index overrides every filter argument and returns one detailed edge.
        if (index is { } one)
        {
            EdgeDetail edge = await this.inspection.DescribeEdgeAsync(one, component);
            string text = InspectionText.EdgeSummary(edge);
            // If only one adjacent face is known, the missing side is shown as "?", e.g. "A / ?".
            if (edge.AdjacentFace1 is not null || edge.AdjacentFace2 is not null)
                text += ", смежные грани: " + (edge.AdjacentFace1 ?? "?") + " / " + (edge.AdjacentFace2 ?? "?");
            // End points are printed only when both are known; otherwise this part is left out
            // entirely.
            if (edge.Start is { } start && edge.End is { } end)
                text += Inv($", концы ({start.X:F2}, {start.Y:F2}, {start.Z:F2}) → ({end.X:F2}, {end.Y:F2}, {end.Z:F2})");
            return ToolAnswer.Structured(text + InspectionText.EdgeCircular(edge), InspectionJson.Edge(edge));
        }
        EdgeFilter filter = new()
        {
            Type = type, Convexity = EdgeConvexity.Parse(convexity), FaceIndex = faceIndex,
            MinX = minX, MaxX = maxX, MinY = minY, MaxY = maxY, MinZ = minZ, MaxZ = maxZ,
        };
        const int EdgeLimit = 60;
        IReadOnlyList<EdgeInfo> edges = await this.query.ListEdgesAsync(filter, EdgeLimit, component);
        // The empty-result hint has the same two cases as for faces: no criteria means a possibly
        // empty model or a missing component.
        if (edges.Count == 0)
        {
            string hint = filter.IsEmpty
                ? EmptyGeometryHint("Рёбер", component)
                : "Под отбор не попало ни одно ребро — ослабьте окно или уберите type.";
            return ToolAnswer.Structured(hint, InspectionJson.Edges(edges, true, hint));
        }
        string breakdown = string.Join(", ", edges.GroupBy(e => e.Type)
            .OrderByDescending(g => g.Count()).Select(g => $"{g.Key} {g.Count()}"));
        string head = (filter.IsEmpty ? $"Рёбер: {edges.Count}" : $"Рёбер под отбор: {edges.Count}") + $" ({breakdown})";
        string indices = "индексы: " + string.Join(",", edges.Select(e => e.Index));
        // Same cut-off rule as for faces: more than 60 edges gives only the header and indices.
        if (edges.Count > EdgeLimit)
        {
            string excess = $"{head}\n{indices}\n({DetailsHiddenEdges})";
            return ToolAnswer.Structured(excess, InspectionJson.Edges(edges, false, DetailsHiddenEdges));
        }
        IEnumerable<string> lines = edges.Select(e =>
        {
            string line = Inv($"  [{e.Index}] {e.Type}, длина {e.Length:F2} мм");
            // With either end unknown, the line falls back to length plus the convexity and angle
            // fragment.
            if (e.Start is not { } start || e.End is not { } end) return line + AngleText(e);
            return line + Inv($", концы ({start.X:F2}, {start.Y:F2}, {start.Z:F2}) → ({end.X:F2}, {end.Y:F2}, {end.Z:F2})")
                + AngleText(e);
        });
        return ToolAnswer.Structured(head + "\n" + indices + "\n" + string.Join("\n", lines), InspectionJson.Edges(edges, true));
    }

    /// <summary>
    /// Empty when the edge has no convexity. Otherwise the convexity value is followed by the angle
    /// between its faces to one decimal, e.g. 90.0°.
    /// </summary>
    private static string AngleText(EdgeInfo e)
        => e.Convexity is null ? "" : Inv($", {e.Convexity} {e.FacesAngle:F1}°");

    /// <summary>Точка на грани там, где из <c>center</c> её не вывести.</summary>
    private static string PointOnFaceText((double X, double Y, double Z)? pointOnFace, (double X, double Y, double Z)? center)
    {
        // No point on the face means nothing is added.
        if (pointOnFace is not { } point) return "";
        // The point is treated as equal to the center when every coordinate differs by less than
        // 0.005 mm, half the 0.01 step shown by F2. Center (10, 0, 0) with point (10.003, 0, 0)
        // adds nothing; (10.01, 0, 0) adds the warning. When the center is missing, the warning is
        // always shown.
        if (center is { } c && Math.Abs(point.X - c.X) < 0.005
            && Math.Abs(point.Y - c.Y) < 0.005 && Math.Abs(point.Z - c.Z) < 0.005) return "";
        return Inv($" ⚠ центр вне грани, точка НА грани ({point.X:F2}, {point.Y:F2}, {point.Z:F2})");
    }

    /// <summary>
    /// Prints the axis point and its direction to three decimals; faces without an axis add
    /// nothing.
    /// </summary>
    private static string AxisText(FaceAxis? axis)
        => axis is null ? ""
            : Inv($", ось ({axis.Point.X:F3}, {axis.Point.Y:F3}, {axis.Point.Z:F3}) → ({axis.Direction.X:F3}, {axis.Direction.Y:F3}, {axis.Direction.Z:F3})");

    /// <summary>Пустой перечень геометрии сборки — почти всегда забытый component.</summary>
    private static string EmptyGeometryHint(string what, int? component) => component is null
        ? what + " нет (модель пуста? если это СБОРКА — укажите component: геометрия принадлежит компонентам, список — describe_model(sections=components))."
        : $"{what} нет у компонента [{component}] (компонент пуст?).";

    /// <summary>
    /// Invariant formatting keeps a decimal point in every number. Under a culture with a decimal
    /// comma, the comma-separated coordinate triples would become ambiguous.
    /// </summary>
    private static string Inv(FormattableString fs) => FormattableString.Invariant(fs);
}
