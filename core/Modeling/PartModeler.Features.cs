using System.Globalization;
using Kompas.Mcp.Core.Documents;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Операции детали над эскизами, рёбрами и гранями; правки дерева построения.</summary>
public sealed partial class PartModeler
{
    private const string Depth = "Расстояние 1";

    /// <summary>Плоскость эскиза, если она параллельна координатной; иначе <c>null</c>.</summary>
    public Task<SketchPlane?> SketchPlaneAsync(string sketch) => _session.RunAsync(app =>
    {
        double[] p = Live<ISketch>(ActiveModel.Part(app), sketch).Placement;
        for (int k = 0; k < 3; k++)
        {
            if (Math.Abs(Math.Abs(p[9 + k]) - 1) < 1e-9)
                return new SketchPlane((CoordinateAxis)k, p[9 + k] > 0);
        }
        return null;
    });

    public Task<string> ExtrudeAsync(
        string sketch, ParameterInput depth, bool cut, bool forward, bool throughAll, ParameterInput thinWall,
        ThinSide thinSide, string? name, FeatureLinkReport report, int? untilFace)
    {
        if (throughAll && !cut)
            throw new ArgumentException("throughAll — только у cut: бобышке задайте depth или untilFace.");
        List<(string, ParameterInput)> sizes = throughAll || untilFace is not null ? [] : [(Depth, depth)];
        if (thinWall.IsExpression || thinWall.Value != 0)
        {
            // Стенка КОМПАС — две толщины: наружу от контура и внутрь; «both» делит толщину пополам.
            ParameterInput half = thinWall.IsExpression ? new(0, $"({thinWall})/2") : new(thinWall.Value / 2);
            ParameterInput none = new(0);
            (ParameterInput outer, ParameterInput inner) = thinSide switch
            {
                ThinSide.Outward => (thinWall, none),
                ThinSide.Inward => (none, thinWall),
                _ => (half, half),
            };
            sizes.AddRange([("Толщина стенки 1", outer), ("Толщина стенки 2", inner)]);
        }
        return BuildAsync(cut ? ksObj3dTypeEnum.o3d_cutExtrusion : ksObj3dTypeEnum.o3d_bossExtrusion, name, report, (part, f) =>
        {
            f.BaseObjects = untilFace is { } face ? [Live<ISketch>(part, sketch), face] : [Live<ISketch>(part, sketch)];
            f.Direction = Way(forward);
            f.EndType = throughAll ? ksEndTypeEnum.etThroughAll
                : untilFace is null ? ksEndTypeEnum.etBlind : ksEndTypeEnum.etUpToSurfaceTo;
        }, [.. sizes]);
    }

    public Task<string> RevolveAsync(
        string sketch, ParameterInput angle, bool cut, bool forward, string? name, FeatureLinkReport report) =>
        BuildAsync(cut ? ksObj3dTypeEnum.o3d_cutRotated : ksObj3dTypeEnum.o3d_bossRotated, name, report, (part, f) =>
        {
            f.BaseObjects = [Live<ISketch>(part, sketch)];
            f.Direction = Way(forward);
        }, ("Угол 1", angle));

    public Task<string> FilletEdgesAsync(IReadOnlyList<int> edges, ParameterInput radius, string? name, FeatureLinkReport report) =>
        Edged(ksObj3dTypeEnum.o3d_fillet, [.. edges.Distinct().Cast<object>()], "Радиус", radius, name, report);

    public Task<string> FilletEdgesByPointsAsync(
        IReadOnlyList<Point3d> points, ParameterInput radius, string? name, FeatureLinkReport report) =>
        Edged(ksObj3dTypeEnum.o3d_fillet, [.. points.Select(At)], "Радиус", radius, name, report);

    public Task<string> FilletEdgeAsync(
        double x, double y, double z, ParameterInput radius, string? name, FeatureLinkReport report) =>
        Edged(ksObj3dTypeEnum.o3d_fillet, [At(new(x, y, z))], "Радиус", radius, name, report);

    public Task<string> ChamferEdgesAsync(
        IReadOnlyList<int> edges, ParameterInput distance, string? name, FeatureLinkReport report) =>
        Edged(ksObj3dTypeEnum.o3d_chamfer, [.. edges.Distinct().Cast<object>()], "Длина 1", distance, name, report);

    public Task<string> ChamferEdgesByPointsAsync(
        IReadOnlyList<Point3d> points, ParameterInput distance, string? name, FeatureLinkReport report) =>
        Edged(ksObj3dTypeEnum.o3d_chamfer, [.. points.Select(At)], "Длина 1", distance, name, report);

    public Task<string> ChamferEdgeAsync(
        double x, double y, double z, ParameterInput distance, string? name, FeatureLinkReport report) =>
        Edged(ksObj3dTypeEnum.o3d_chamfer, [At(new(x, y, z))], "Длина 1", distance, name, report);

    public Task<string> ShellAsync(
        IReadOnlyList<int> faces, ParameterInput thickness, bool outward, string? name, FeatureLinkReport report) =>
        BuildAsync(ksObj3dTypeEnum.o3d_shellOperation, name, report, (_, f) =>
        {
            f.BaseObjects = [.. (faces ?? []).Distinct().Cast<object>()];
            f.Direction = Way(outward);
        }, ("Толщина", thickness));

    public Task<string> RibAsync(
        string sketch, ParameterInput thickness, string side, bool symmetric, ParameterInput angle, string? name,
        FeatureLinkReport report)
    {
        // Сторона — направление в плоскости эскиза, куда ребро достраивается до тела.
        double[] toward = EnumInput.Key(side, "side") switch
        {
            "up" => [0, 1],
            "down" => [0, -1],
            "left" => [-1, 0],
            "right" => [1, 0],
            _ => throw new ArgumentException($"Неизвестная сторона side '{side}'. Допустимо: left | right | up | down."),
        };
        return BuildAsync(ksObj3dTypeEnum.o3d_ribOperation, name, report, (part, f) =>
        {
            f.BaseObjects = [Live<ISketch>(part, sketch), toward];
            f.Direction = symmetric ? ksDirectionTypeEnum.dtMiddlePlane : ksDirectionTypeEnum.dtNormal;
        }, ("Толщина", thickness), ("Угол уклона", angle));
    }

    public Task<string> SweepAsync(string profile, string path, bool cut, string? name) =>
        BuildAsync(cut ? ksObj3dTypeEnum.o3d_cutEvolution : ksObj3dTypeEnum.o3d_bossEvolution, name, null,
            (part, f) => f.BaseObjects = [Live<ISketch>(part, profile), Live<ISketch>(part, path)]);

    public Task<string> LoftAsync(IReadOnlyList<string> sketches, bool closed, bool cut, string? name)
    {
        if (sketches.Distinct(StringComparer.Ordinal).Count() < 2)
            throw new ArgumentException("loft требует минимум два разных эскиза-сечения в sketchIds.");
        return BuildAsync(cut ? ksObj3dTypeEnum.o3d_cutLoft : ksObj3dTypeEnum.o3d_bossLoft, name, null, (part, f) =>
        {
            f.BaseObjects = [.. sketches.Select(s => Live<ISketch>(part, s))];
            f.Closed = closed;
        });
    }

    /// <summary>Габариты эскизов-сечений по порядку; <c>null</c> у эскиза, габарит которого не прочитан.</summary>
    public Task<IReadOnlyList<BoundingBox?>> SectionBoxesAsync(IReadOnlyList<string> sketches) => _session.RunAsync(app =>
    {
        IPart7 part = ActiveModel.Part(app);
        return (IReadOnlyList<BoundingBox?>)[.. sketches.Select(s => SketchBox(Live<ISketch>(part, s)))];
    });

    public Task<string> LinearPatternAsync(
        IReadOnlyList<string> sources, CoordinateAxis axis, ParameterInput count, ParameterInput step, bool geometric,
        string? name, FeatureLinkReport report) =>
        Pattern(ksObj3dTypeEnum.o3d_meshCopy, sources, axis, count, step, false, geometric, name, report);

    public Task<string> CircularPatternAsync(
        IReadOnlyList<string> sources, CoordinateAxis axis, ParameterInput count, ParameterInput step, bool reverse,
        bool geometric, string? name, FeatureLinkReport report) =>
        Pattern(ksObj3dTypeEnum.o3d_circularCopy, sources, axis, count, step, reverse, geometric, name, report);

    public Task<string> MirrorOperationAsync(IReadOnlyList<string> sources, BasePlane plane, string? name) =>
        BuildAsync(ksObj3dTypeEnum.o3d_mirrorOperation, name, null,
            (part, f) => f.BaseObjects = [.. sources.Select(s => Live<IFeature7>(part, s)), Base(part, plane)]);

    public Task<string> MirrorBodyAsync(BasePlane plane, string? name) =>
        BuildAsync(ksObj3dTypeEnum.o3d_mirrorAllOperation, name, null, (part, f) => f.BaseObjects = [Base(part, plane)]);

    public Task<string> DraftAsync(
        IReadOnlyList<int> faces, BasePlane neutralPlane, ParameterInput angle, bool outward, string? name,
        FeatureLinkReport report) =>
        BuildAsync(ksObj3dTypeEnum.o3d_incline, name, report, (part, f) =>
        {
            f.BaseObjects = [Base(part, neutralPlane), .. (faces ?? []).Distinct().Cast<object>()];
            f.Direction = Way(outward);
        }, ("Угол уклона", angle));

    /// <summary>Удаляет узел по хендлу; возвращает имя удалённого узла.</summary>
    public Task<string> DeleteAsync(string id) => _session.RunAsync(app =>
    {
        IPart7 part = ActiveModel.Part(app);
        return Remove(part, Live<IFeature7>(part, id), id);
    });

    public Task<BatchDeleteResult> DeleteManyAsync(IReadOnlyList<string> ids) => _session.RunAsync(app =>
    {
        IPart7 part = ActiveModel.Part(app);
        int deleted = 0;
        List<string> lines = [];
        foreach (string id in ids)
        {
            // Каскад прежнего удаления мог унести и этот узел: такой хендл — строка отчёта, не ошибка всей пачки.
            try
            {
                lines.Add($"{id}: {Remove(part, Live<IFeature7>(part, id), id)} удалена.");
                deleted++;
            }
            catch (BuildHandleInputException e)
            {
                lines.Add(e.Message);
            }
        }
        return new BatchDeleteResult(deleted, lines);
    });

    public Task<BatchDeleteResult> DeleteByTreeIndexAsync(IReadOnlyList<int> indices) => _session.RunAsync(app =>
    {
        IPart7 part = ActiveModel.Part(app);
        // Узлы берутся до первого удаления: каскад сдвигает нумерацию.
        IFeature7[] tree = part.Features;
        int deleted = 0;
        List<string> lines = [];
        foreach (int i in indices)
        {
            if (Node(tree, i) is not { } node)
                lines.Add($"[{i}] нет такого узла (узлов: {tree.Length}).");
            else if (!part.Features.Contains(node))
                lines.Add($"[{i}] «{node.Name}» уже удалён каскадом.");
            else
            {
                lines.Add($"[{i}] {Remove(part, node, null)} удалена.");
                deleted++;
            }
        }
        return new BatchDeleteResult(deleted, lines);
    });

    public Task<FeatureSuppressResult> SuppressAsync(IReadOnlyList<string> ids, IReadOnlyList<int> indices, bool suppressed) =>
        _session.RunAsync(app =>
        {
            IPart7 part = ActiveModel.Part(app);
            IFeature7[] tree = part.Features;
            List<(string Address, IFeature7? Node)> targets =
            [
                .. ids.Select(id => (id, (IFeature7?)Live<IFeature7>(part, id))),
                .. indices.Select(i => ($"[{i}]", Node(tree, i))),
            ];
            int changed = 0;
            List<string> lines = [];
            foreach ((string address, IFeature7? node) in targets)
            {
                if (node is null)
                    lines.Add($"{address}: нет такого узла (узлов: {tree.Length}).");
                else if (node.Excluded == suppressed)
                    lines.Add($"{address} «{node.Name}»: уже {(suppressed ? "исключён" : "в расчёте")}.");
                else
                {
                    node.Excluded = suppressed;
                    changed++;
                    lines.Add($"{address} «{node.Name}»: {(suppressed ? "исключён из расчёта" : "возвращён в расчёт")}.");
                }
            }
            if (changed > 0)
                part.RebuildModel();
            return new FeatureSuppressResult(changed, lines);
        });

    public Task<FeatureRenameResult> RenameAsync(string id, string name) =>
        _session.RunAsync(app => Rename(Live<IFeature7>(ActiveModel.Part(app), id), name));

    public Task<FeatureRenameResult> RenameByTreeIndexAsync(int index, string name) => _session.RunAsync(app =>
    {
        IFeature7[] tree = ActiveModel.Part(app).Features;
        return Rename(Node(tree, index)
            ?? throw new ArgumentException($"featureIndex={index}: нет такого узла (узлов: {tree.Length}) — describe_model(sections=tree)."), name);
    });

    public Task RebuildAsync() => _session.RunAsync(app =>
    {
        if (!ActiveModel.Part(app).RebuildModel())
            throw new InvalidOperationException(
                "Перестроение не удалось: выражение переменной не вычисляется или переменные ссылаются друг на друга по кругу.");
    });

    /// <summary>Объект по хендлу, если узел ещё в дереве; узел, унесённый каскадом, делает хендл неживым.</summary>
    internal T Live<T>(IPart7 part, string handle) where T : class
    {
        T found = Resolve<T>(handle);
        if (found is IFeature7 node && !part.Features.Contains(node))
        {
            Forget(handle);
            throw new BuildHandleInputException($"«{handle}» — не живой хендл: узел удалён из дерева.");
        }
        return found;
    }

    /// <summary>
    /// Новая операция: опоры, размеры (выражение, которое КОМПАС не принял, — отказ), имя, построение. Хендл «op_…».
    /// </summary>
    internal Task<string> BuildAsync(
        ksObj3dTypeEnum type, string? name, FeatureLinkReport? report, Action<IPart7, IFeature7> setup,
        params (string Note, ParameterInput Input)[] sizes) => _session.RunAsync(app =>
    {
        IPart7 part = ActiveModel.Part(app);
        IFeature7 feature = part.NewFeature(type);
        setup(part, feature);
        Size(feature, report, sizes);
        if (!string.IsNullOrWhiteSpace(name))
            feature.Name = name.Trim();
        if (!feature.Create())
            throw new InvalidOperationException($"Операция не построена: {feature.Error}");
        return RegisterFeature(feature);
    });

    /// <summary>Задать размеры операции; выражения — в отчёт о связях, глубина выдавливания — в ResolvedDepth.</summary>
    internal static void Size(IFeature7 feature, FeatureLinkReport? report, params (string Note, ParameterInput Input)[] sizes)
    {
        IVariable7[] parameters = feature.Variables;
        foreach ((string note, ParameterInput input) in sizes)
        {
            IVariable7 parameter = parameters.First(p => p.ParameterNote == note);
            string text = input.ToString();
            parameter.Expression = text;
            if (!input.IsExpression)
                continue;
            // Параметр операции молча оставляет прежнее выражение, если новое не вычисляется.
            if (parameter.Expression != text)
                throw new ArgumentException($"Выражение «{text}» («{note}») не вычисляется по переменным модели — help(topic=\"parameter-expressions\").");
            report?.Add($"«{note}» связан: {text} = {parameter.Value.ToString(CultureInfo.InvariantCulture)}.");
            if (note == Depth && report is not null)
                report.ResolvedDepth = parameter.Value;
        }
    }

    private Task<string> Edged(
        ksObj3dTypeEnum type, object[] edges, string note, ParameterInput size, string? name, FeatureLinkReport report) =>
        BuildAsync(type, name, report, (_, f) => f.BaseObjects = edges, (note, size));

    private Task<string> Pattern(
        ksObj3dTypeEnum type, IReadOnlyList<string> sources, CoordinateAxis axis, ParameterInput count, ParameterInput step,
        bool reverse, bool geometric, string? name, FeatureLinkReport report) =>
        BuildAsync(type, name, report, (part, f) =>
        {
            f.BaseObjects = [.. sources.Select(s => Live<IFeature7>(part, s)), part.DefaultObject(ksObj3dTypeEnum.o3d_axisOX + (int)axis)];
            f.Direction = Way(!reverse);
            f.Geometric = geometric;
        }, ("Количество", count), ("Шаг", step));

    private string Remove(IPart7 part, IFeature7 node, string? handle)
    {
        string name = node.Name;
        IFeature7[] before = part.Features;
        if (!node.Delete())
            throw new InvalidOperationException($"«{name}» не удаляется: {node.Error}");
        if (handle is not null)
            Forget(handle);
        string[] cascade = [.. before.Except(part.Features).Where(f => f != node).Select(f => $"«{f.Name}»")];
        return $"{(node is ISketch ? "Ветка эскиза" : "Операция")} «{name}»"
            + (cascade.Length == 0 ? "" : $" (каскадом с ней: {string.Join(", ", cascade)})");
    }

    private static FeatureRenameResult Rename(IFeature7 node, string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Новое имя узла name пусто.");
        string old = node.Name;
        node.Name = name.Trim();
        return new(old, node.Name);
    }

    private static IFeature7? Node(IFeature7[] tree, int index) => index >= 0 && index < tree.Length ? tree[index] : null;

    private static object Base(IPart7 part, BasePlane plane) => part.DefaultObject(plane switch
    {
        BasePlane.XOY => ksObj3dTypeEnum.o3d_planeXOY,
        BasePlane.XOZ => ksObj3dTypeEnum.o3d_planeXOZ,
        _ => ksObj3dTypeEnum.o3d_planeYOZ,
    });

    /// <summary>Габарит эскиза в мире по габаритам его объектов; <c>null</c> — эскиз пуст.</summary>
    private static BoundingBox? SketchBox(ISketch sketch)
    {
        double[] p = sketch.Placement;
        List<(double X, double Y, double Z)> corners = [];
        foreach (IDrawingObject o in sketch.BeginEdit().Objects)
        {
            if (!o.GetGabarit(out double x1, out double y1, out double x2, out double y2))
                continue;
            foreach ((double u, double v) in new[] { (x1, y1), (x1, y2), (x2, y1), (x2, y2) })
                corners.Add((p[0] + u * p[3] + v * p[6], p[1] + u * p[4] + v * p[7], p[2] + u * p[5] + v * p[8]));
        }
        sketch.EndEdit();
        return corners.Count == 0 ? null : new BoundingBox
        {
            MinX = corners.Min(c => c.X), MinY = corners.Min(c => c.Y), MinZ = corners.Min(c => c.Z),
            MaxX = corners.Max(c => c.X), MaxY = corners.Max(c => c.Y), MaxZ = corners.Max(c => c.Z),
        };
    }

    private static ksDirectionTypeEnum Way(bool forward) => forward ? ksDirectionTypeEnum.dtNormal : ksDirectionTypeEnum.dtReverse;

    private static double[] At(Point3d p) => [p.X, p.Y, p.Z];
}
