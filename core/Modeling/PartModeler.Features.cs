/*
 * Builds, deletes, suppresses and renames features in the active part, sharing the handle map with
 * the rest of the modeler. Most operations go through BuildAsync. It creates a feature of the
 * given type, and a setup callback sets its base objects and direction. Size then writes the
 * sizes, an optional name is applied, and the feature is created and registered under an op_
 * handle. Size sets each size by its parameter caption; for expressions, it checks that the model
 * kept the text and records the link. Deletion drops the handle of every feature that vanished,
 * including those removed in cascade.
 */
using System.Globalization;
using Kompas6Constants;
using KompasAPI7;
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.Mcp.Core.Modeling;

public sealed partial class PartModeler
{
    /// <summary>
    /// Caption of the first extent parameter. When a depth is linked by expression, Size copies its
    /// computed value into the report.
    /// </summary>
    private const string Depth = "Расстояние 1";

    /// <summary>Плоскость эскиза, если она параллельна координатной.</summary>
    public Task<SketchPlane?> SketchPlaneAsync(string sketch) => _session.RunAsync(_ =>
    {
        double[] p = Resolve<ISketch>(sketch).Placement;
        // Entries 0–8 are the origin and the two in-plane axes, as SketchBox uses them. From entry
        // 9 on, a component within 1e-9 of ±1 marks a plane parallel to a coordinate plane:
        // (0,0,-1) gives index 2 and false. A tilted plane gives null.
        int k = Array.FindIndex(p[9..], n => Math.Abs(Math.Abs(n) - 1) < 1e-9);
        return k < 0 ? null : new SketchPlane((CoordinateAxis)k, p[9 + k] > 0);
    });

    public Task<string> ExtrudeAsync(
        string sketch, ParameterInput depth, bool cut, bool forward, bool throughAll, ParameterInput thinWall,
        ThinSide thinSide, string? name, FeatureLinkReport report, int? untilFace)
    {
        // Only a cut may go through all; a boss must end at a depth or at a face.
        if (throughAll && !cut) throw new ArgumentException("throughAll — только у cut: бобышке задайте depth или untilFace.");
        // A depth size is written only for a blind end; through-all and up-to-face ends get none.
        List<(string, ParameterInput)> sizes = throughAll || untilFace is not null ? [] : [(Depth, depth)];
        if (thinWall.IsExpression || thinWall.Value != 0)
        {
            // A two-sided wall halves the thickness: 4 gives 2 and 2, and the expression "t"
            // becomes "(t)/2", so the model computes the half.
            ParameterInput half = thinWall.IsExpression ? new(0, $"({thinWall})/2") : new(thinWall.Value / 2), none = new(0);
            // Outward puts the whole thickness on wall 1 and Inward on wall 2; any other side
            // splits it evenly.
            var (outer, inner) = thinSide switch { ThinSide.Outward => (thinWall, none), ThinSide.Inward => (none, thinWall), _ => (half, half) };
            sizes.AddRange([("Толщина стенки 1", outer), ("Толщина стенки 2", inner)]);
        }
        return BuildAsync(cut ? o3d_cutExtrusion : o3d_bossExtrusion, name, report, (_, f) =>
        {
            // For an up-to-face end, the face index follows the sketch among the base objects.
            f.BaseObjects = untilFace is { } face ? [Resolve<ISketch>(sketch), face] : [Resolve<ISketch>(sketch)];
            f.Direction = Way(forward);
            f.EndType = throughAll ? ksEndTypeEnum.etThroughAll : untilFace is null ? ksEndTypeEnum.etBlind : ksEndTypeEnum.etUpToSurfaceTo;
        }, [.. sizes]);
    }

    public Task<string> RevolveAsync(string sketch, ParameterInput angle, bool cut, bool forward, string? name, FeatureLinkReport report) =>
        BuildAsync(cut ? o3d_cutRotated : o3d_bossRotated, name, report,
            (_, f) => (f.BaseObjects, f.Direction) = ([Resolve<ISketch>(sketch)], Way(forward)), ("Угол 1", angle));

    public Task<string> FilletEdgesAsync(IReadOnlyList<int> edges, ParameterInput radius, string? name, FeatureLinkReport report) =>
        Edged(o3d_fillet, Ids(edges), radius, name, report);

    public Task<string> FilletEdgesByPointsAsync(IReadOnlyList<Point3d> points, ParameterInput radius, string? name, FeatureLinkReport report) =>
        Edged(o3d_fillet, [.. points.Select(At)], radius, name, report);

    public Task<string> FilletEdgeAsync(double x, double y, double z, ParameterInput radius, string? name, FeatureLinkReport report) =>
        Edged(o3d_fillet, [At(new(x, y, z))], radius, name, report);

    public Task<string> ChamferEdgesAsync(IReadOnlyList<int> edges, ParameterInput distance, string? name, FeatureLinkReport report) =>
        Edged(o3d_chamfer, Ids(edges), distance, name, report);

    public Task<string> ChamferEdgesByPointsAsync(IReadOnlyList<Point3d> points, ParameterInput distance, string? name, FeatureLinkReport report) =>
        Edged(o3d_chamfer, [.. points.Select(At)], distance, name, report);

    public Task<string> ChamferEdgeAsync(double x, double y, double z, ParameterInput distance, string? name, FeatureLinkReport report) =>
        Edged(o3d_chamfer, [At(new(x, y, z))], distance, name, report);

    public Task<string> ShellAsync(IReadOnlyList<int> faces, ParameterInput thickness, bool outward, string? name, FeatureLinkReport report) =>
        BuildAsync(o3d_shellOperation, name, report, (_, f) => (f.BaseObjects, f.Direction) = (Ids(faces), Way(outward)), ("Толщина", thickness));

    public Task<string> RibAsync(
        string sketch, ParameterInput thickness, string side, bool symmetric, ParameterInput angle, string? name, FeatureLinkReport report)
    {
        // The side becomes a 2D direction vector, passed as the second base object. Symmetric ribs
        // use the middle-plane direction instead.
        double[] toward = EnumInput.Key(side, "side") switch
        {
            "up" => [0, 1], "down" => [0, -1], "left" => [-1, 0], "right" => [1, 0],
            _ => throw new ArgumentException($"Неизвестная сторона side '{side}'. Допустимо: left | right | up | down."),
        };
        return BuildAsync(o3d_ribOperation, name, report, (_, f) => (f.BaseObjects, f.Direction) =
            ([Resolve<ISketch>(sketch), toward], symmetric ? ksDirectionTypeEnum.dtMiddlePlane : ksDirectionTypeEnum.dtNormal),
            ("Толщина", thickness), ("Угол уклона", angle));
    }

    public Task<string> SweepAsync(string profile, string path, bool cut, string? name) =>
        BuildAsync(cut ? o3d_cutEvolution : o3d_bossEvolution, name, null, (_, f) => f.BaseObjects = [Resolve<ISketch>(profile), Resolve<ISketch>(path)]);

    public Task<string> LoftAsync(IReadOnlyList<string> sketches, bool closed, bool cut, string? name) =>
        sketches.Distinct(StringComparer.Ordinal).Count() < 2
            ? throw new ArgumentException("loft требует минимум два разных эскиза-сечения в sketchIds.")
            : BuildAsync(cut ? o3d_cutLoft : o3d_bossLoft, name, null,
                (_, f) => (f.BaseObjects, f.Closed) = ([.. sketches.Select(Resolve<ISketch>)], closed));

    public Task<IReadOnlyList<BoundingBox?>> SectionBoxesAsync(IReadOnlyList<string> sketches) =>
        _session.RunAsync(_ => (IReadOnlyList<BoundingBox?>)[.. sketches.Select(s => SketchBox(Resolve<ISketch>(s)))]);

    public Task<string> LinearPatternAsync(
        IReadOnlyList<string> sources, CoordinateAxis axis, ParameterInput count, ParameterInput step, bool geometric,
        string? name, FeatureLinkReport report) =>
        Pattern(o3d_meshCopy, sources, axis, count, step, false, geometric, name, report);

    public Task<string> CircularPatternAsync(
        IReadOnlyList<string> sources, CoordinateAxis axis, ParameterInput count, ParameterInput step, bool reverse,
        bool geometric, string? name, FeatureLinkReport report) =>
        Pattern(o3d_circularCopy, sources, axis, count, step, reverse, geometric, name, report);

    public Task<string> MirrorOperationAsync(IReadOnlyList<string> sources, BasePlane plane, string? name) =>
        BuildAsync(o3d_mirrorOperation, name, null, (part, f) => f.BaseObjects = [.. sources.Select(Resolve<IFeature7>), PlaneOf(part, plane)]);

    public Task<string> MirrorBodyAsync(BasePlane plane, string? name) =>
        BuildAsync(o3d_mirrorAllOperation, name, null, (part, f) => f.BaseObjects = [PlaneOf(part, plane)]);

    public Task<string> DraftAsync(
        IReadOnlyList<int> faces, BasePlane neutralPlane, ParameterInput angle, bool outward, string? name, FeatureLinkReport report) =>
        BuildAsync(o3d_incline, name, report,
            (part, f) => (f.BaseObjects, f.Direction) = ([PlaneOf(part, neutralPlane), .. Ids(faces)], Way(outward)), ("Угол уклона", angle));

    public Task<string> DeleteAsync(string id) => OnPart(part => Remove(part, Resolve<IFeature7>(id)));

    /// <summary>
    /// Each id is deleted on its own; an unknown or wrong-kind handle becomes its own line, while
    /// any other exception ends the batch.
    /// </summary>
    public Task<BatchDeleteResult> DeleteManyAsync(IReadOnlyList<string> ids) => OnPart(part => Deleted([.. ids.Select(id =>
    {
        try { return $"{id}: {Remove(part, Resolve<IFeature7>(id))} удалена."; }
        catch (BuildHandleInputException e) { return e.Message; }
    })]));

    public Task<BatchDeleteResult> DeleteByTreeIndexAsync(IReadOnlyList<int> indices) => OnPart(part =>
    {
        IFeature7[] tree = part.Features;
        // Indices refer to the tree as read before any deletion. A node removed in cascade by an
        // earlier index is caught by re-reading Features.
        return Deleted([.. indices.Select(i => Node(tree, i) is not { } node ? $"[{i}] нет такого узла (узлов: {tree.Length})."
            : !part.Features.Contains(node) ? $"[{i}] «{node.Name}» уже удалён каскадом."
            : $"[{i}] {Remove(part, node)} удалена.")]);
    });

    public Task<FeatureSuppressResult> SuppressAsync(IReadOnlyList<string> ids, IReadOnlyList<int> indices, bool suppressed) => OnPart(part =>
    {
        IFeature7[] tree = part.Features;
        int changed = 0;
        List<string> lines = [];
        // ToList resolves every handle before the loop, so a bad handle throws before any node
        // changes. Indices out of range give null and a not-found line.
        foreach ((string at, IFeature7? node) in ids.Select(id => (id, (IFeature7?)Resolve<IFeature7>(id))).ToList().Concat(indices.Select(i => ($"[{i}]", Node(tree, i)))))
        {
            // Nodes already in the requested state count as unchanged. The model is rebuilt once,
            // and only when something changed.
            bool change = node is not null && node.Excluded != suppressed;
            if (change) (node!.Excluded, changed) = (suppressed, changed + 1);
            lines.Add(node is null ? $"{at}: нет такого узла (узлов: {tree.Length})."
                : $"{at} «{node.Name}»: {(change ? "" : "уже ")}{(suppressed ? "исключён из расчёта" : "в расчёте")}.");
        }
        if (changed > 0) part.RebuildModel();
        return new FeatureSuppressResult(changed, lines);
    });

    public Task<FeatureRenameResult> RenameAsync(string id, string name) => _session.RunAsync(_ => Rename(Resolve<IFeature7>(id), name));

    public Task<FeatureRenameResult> RenameByTreeIndexAsync(int index, string name) => OnPart(part => Rename(Node(part.Features, index)
        ?? throw new ArgumentException($"featureIndex={index}: нет такого узла (узлов: {part.Features.Length}) — describe_model(sections=tree)."), name));

    /// <summary>
    /// The 0 only satisfies OnPart's result type.
    /// </summary>
    public Task RebuildAsync() => OnPart(part => part.RebuildModel()
        ? 0 : throw new InvalidOperationException("Перестроение не удалось: выражение переменной не вычисляется или переменные замкнуты в круг."));

    internal Task<string> BuildAsync(
        ksObj3dTypeEnum type, string? name, FeatureLinkReport? report, Action<IPart7, IFeature7> setup,
        params (string Note, ParameterInput Input)[] sizes) => OnPart(part =>
    {
        IFeature7 feature = part.NewFeature(type);
        setup(part, feature);
        Size(feature, report, sizes);
        if (!string.IsNullOrWhiteSpace(name)) feature.Name = name.Trim();
        // Create runs last. On failure, the feature's Error text is reported and no handle is
        // registered.
        return feature.Create() ? RegisterFeature(feature) : throw new InvalidOperationException($"Операция не построена: {feature.Error}");
    });

    internal static void Size(IFeature7 feature, FeatureLinkReport? report, params (string Note, ParameterInput Input)[] sizes)
    {
        foreach ((string note, ParameterInput input) in sizes)
        {
            // First throws when the feature has no parameter with that caption.
            IVariable7 parameter = feature.Variables.First(p => p.ParameterNote == note);
            string text = input.ToString();
            parameter.Expression = text;
            // Numbers are written unchecked; only expressions are verified by reading the stored
            // text back.
            if (!input.IsExpression) continue;
            // Не вычислимое выражение КОМПАС молча не принимает.
            if (parameter.Expression != text)
                throw new ArgumentException($"Выражение «{text}» («{note}») не вычисляется по переменным модели — help(topic=\"parameter-expressions\").");
            report?.Add($"«{note}» связан: {text} = {parameter.Value.ToString(CultureInfo.InvariantCulture)}.");
            // Only the depth caption fills ResolvedDepth: with h = 5, the expression "h*2" records
            // 10.
            if (note == Depth && report is not null) report.ResolvedDepth = parameter.Value;
        }
    }

    internal static ksDirectionTypeEnum Way(bool forward) => forward ? ksDirectionTypeEnum.dtNormal : ksDirectionTypeEnum.dtReverse;

    private Task<string> Edged(ksObj3dTypeEnum type, object[] edges, ParameterInput size, string? name, FeatureLinkReport report) =>
        BuildAsync(type, name, report, (_, f) => f.BaseObjects = edges, (type == o3d_fillet ? "Радиус" : "Длина 1", size));

    private Task<string> Pattern(
        ksObj3dTypeEnum type, IReadOnlyList<string> sources, CoordinateAxis axis, ParameterInput count, ParameterInput step,
        bool reverse, bool geometric, string? name, FeatureLinkReport report) =>
        BuildAsync(type, name, report, (part, f) => (f.BaseObjects, f.Direction, f.Geometric) =
            ([.. sources.Select(Resolve<IFeature7>), part.DefaultObject(o3d_axisOX + (int)axis)], Way(!reverse), geometric),
            ("Количество", count), ("Шаг", step));

    private string Remove(IPart7 part, IFeature7 node)
    {
        string name = node.Name;
        // The tree before and after Delete shows every node removed along with this one.
        IFeature7[] before = part.Features;
        if (!node.Delete()) throw new InvalidOperationException($"«{name}» не удаляется: {node.Error}");
        IFeature7[] left = part.Features;
        // Every handle whose feature is gone is removed under the lock, cascaded nodes included,
        // so later Resolve calls report those handles as not live.
        lock (_handles)
            foreach (string gone in _handles.Where(h => h.Value is IFeature7 f && !left.Contains(f)).Select(h => h.Key).ToList())
                _handles.Remove(gone);
        // The list names every other node that left the tree, never the deleted node itself.
        string[] cascade = [.. before.Except(left).Where(f => f != node).Select(f => $"«{f.Name}»")];
        return $"{(node is ISketch ? "Ветка эскиза" : "Операция")} «{name}»" + (cascade.Length == 0 ? "" : $" (каскадом с ней: {string.Join(", ", cascade)})");
    }

    /// <summary>
    /// Success is counted by the " удалена." suffix, which only the lines built from Remove carry.
    /// </summary>
    private static BatchDeleteResult Deleted(List<string> lines) => new(lines.Count(l => l.EndsWith(" удалена.", StringComparison.Ordinal)), lines);

    private static FeatureRenameResult Rename(IFeature7 node, string name)
    {
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Новое имя узла name пусто.");
        string old = node.Name;
        node.Name = name.Trim();
        // The new name is read back from the node, not echoed from the input.
        return new(old, node.Name);
    }

    private static IFeature7? Node(IFeature7[] tree, int index) => index >= 0 && index < tree.Length ? tree[index] : null;

    /// <summary>
    /// Null becomes empty, and duplicate ids are dropped before boxing.
    /// </summary>
    private static object[] Ids(IReadOnlyList<int>? ids) => [.. (ids ?? []).Distinct().Cast<object>()];

    private static BoundingBox? SketchBox(ISketch sketch)
    {
        double[] p = sketch.Placement;
        List<double[]> c = [];
        // Each object's gabarit corners are mapped to model space as origin + u·axis1 + v·axis2
        // from Placement. With origin (0,0,5) and first axis (1,0,0), corner (10,0) becomes
        // (10,0,5). Editing always ends afterwards.
        foreach (IDrawingObject o in sketch.BeginEdit().Objects)
            if (o.GetGabarit(out double x1, out double y1, out double x2, out double y2))
                foreach (var (u, v) in new[] { (x1, y1), (x1, y2), (x2, y1), (x2, y2) })
                    c.Add([.. Enumerable.Range(0, 3).Select(k => p[k] + u * p[3 + k] + v * p[6 + k])]);
        sketch.EndEdit();
        return BoundingBox.Of(c);
    }

    private static double[] At(Point3d p) => [p.X, p.Y, p.Z];
}
