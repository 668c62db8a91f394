/*
 * Drives building in the active part: sketches on base, offset, angled, three-point or face
 * supports, along with sketch editing and description, text measuring and fragment files. Every
 * model call runs through the session's RunAsync, mostly via OnPart, which passes the active part
 * to the work. Created sketches and features go into one handle map under sk_ and op_ keys drawn
 * from a single counter, and Resolve looks them up by type. Fragment work uses a temporary
 * fragment document that is closed without saving.
 */
using System.Runtime.InteropServices;
using Kompas.Mcp.Core.Documents;
using Kompas6Constants;
using KompasAPI7;
using static Kompas6Constants.ksObj3dTypeEnum;
using static Kompas6Constants.ksDirectionTypeEnum;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Построение в активной детали: эскизы, фрагменты, операции, хендлы.</summary>
public sealed partial class PartModeler(KompasSession session)
{
    private readonly KompasSession _session = session;

    // Счётчик не сбрасывается: старый хендл — неживой, а не чужой.
    private readonly Dictionary<string, object> _handles = [];
    private int _counter;

    /// <summary>Сброс хендлов при смене документа.</summary>
    public void ResetOnSta() => _handles.Clear();

    public string DescribeLiveHandles() => _handles.Count == 0
        ? "Живых хендлов нет: они сбрасываются при смене активного документа." : $"Живые хендлы: {string.Join(", ", _handles.Keys)}.";

    internal string RegisterFeature(object feature) => Register("op_", feature);

    /// <summary>
    /// A missing handle and a handle of the wrong type give different messages. For the wrong type,
    /// the hint names the prefix opposite to the one given.
    /// </summary>
    internal T Resolve<T>(string handle) where T : class => _handles.GetValueOrDefault(handle) is var found && found is T t ? t
        : throw new BuildHandleInputException(found is null
            ? $"«{handle}» — не живой хендл: хендлы сбрасываются при смене активного документа и удалении объекта."
            : $"«{handle}» — хендл не того вида: здесь нужен {(handle.StartsWith("sk_") ? "«op_…»" : "«sk_…»")}.");

    private string Register(string prefix, object target)
    {
        // Pre-increment makes the first key sk_1 or op_1; both prefixes share the counter, so sk_1
        // is followed by op_2.
        _handles[prefix + ++_counter] = target;
        return prefix + _counter;
    }

    /// <summary>Выражения вычисляет КОМПАС — в пробной переменной модели.</summary>
    public Task<IReadOnlyList<double>> EvaluateAsync(IReadOnlyList<(string Name, ParameterInput Input)> expressions) =>
        !expressions.Any(e => e.Input.IsExpression) ? Task.FromResult<IReadOnlyList<double>>([.. expressions.Select(e => e.Input.Value)])
        : OnPart<IReadOnlyList<double>>(part =>
        {
            // A temporary variable evaluates each expression in turn and is deleted in finally,
            // even when one of them fails.
            IVariable7 probe = part.AddVariable("mcp_probe_", 0, "");
            try { return [.. expressions.Select(e => e.Input.IsExpression ? Probe(probe, e.Name, e.Input.Expression!) : e.Input.Value)]; }
            finally { probe.Delete(); }
        });

    private static double Probe(IVariable7 probe, string name, string expression)
    {
        // A COMException on assignment means the expression did not evaluate; it is rethrown as an
        // ArgumentException naming the input.
        try { probe.Expression = expression; }
        catch (COMException ex) { throw new ArgumentException($"{name}: выражение «{expression}» не вычисляется: {ex.Message} — help(topic=\"parameter-expressions\")."); }
        return probe.Value;
    }

    public Task<IReadOnlyList<double>> ResolveDimensionValuesAsync(IReadOnlyList<SketchDimension> dimensions) =>
        EvaluateAsync([.. dimensions.Select((d, i) => ($"dimensions[{i}].value", d.Value))]);

    public Task<string> OpenSketchAsync(BasePlane plane, string? name) => OnPart(part => NewSketch(part, PlaneOf(part, plane), name).Handle);

    public Task<string> OpenSketchOnOffsetPlaneAsync(
        BasePlane plane, ParameterInput offset, bool forward, string? name, CancellationToken ct = default, FeatureLinkReport? report = null) =>
        OnPart(part => NewSketch(part, NewPlane(part, o3d_planeOffset, [PlaneOf(part, plane)], "offset", report,
            forward ? dtNormal : dtReverse, ("Смещение", offset)), name).Handle);

    /// <summary>Без оси — первая ось в имени плоскости: X у XOY и XOZ, Y у YOZ.</summary>
    public Task<AuxPlaneSketch> OpenSketchOnAnglePlaneAsync(
        BasePlane plane, ParameterInput angle, AuxPlaneAxis? axis, string? name, CancellationToken ct = default, FeatureLinkReport? report = null) =>
        OnPart(part => NewSketch(part, NewPlane(part, o3d_planeAngle,
            [PlaneOf(part, plane), axis?.Edge ?? part.DefaultObject(o3d_axisOX + ((axis?.Coordinate ?? plane.ToString()[0]) - 'X'))],
            "planeAngle", report, dtNormal, ("Угол", angle)), name));

    public Task<AuxPlaneSketch> OpenSketchOnThreePointsAsync(IReadOnlyList<Point3d> points, string? name) =>
        OnPart(part => NewSketch(part, NewPlane(part, o3d_plane3Points, [.. points.Select(p => new[] { p.X, p.Y, p.Z })], "planePoints", null, dtNormal), name));

    public Task<string> OpenSketchOnFaceIndexAsync(int faceIndex, string? name) => OnPart(part => NewSketch(part, faceIndex, name).Handle);

    public Task<string> OpenSketchOnFaceAsync(double x, double y, double z, string? name) =>
        OnPart(part => NewSketch(part, new[] { x, y, z }, name).Handle);

    /// <summary>
    /// A sketch that is not being edited is left as it is.
    /// </summary>
    public Task CloseSketchAsync(string sketchId) => _session.RunAsync(_ => { if (Resolve<ISketch>(sketchId) is { IsEditing: true } s) s.EndEdit(); });

    /// <summary>Эскиз закрывается всегда.</summary>
    public async Task<IReadOnlyList<string>> AddEntitiesAsync(string sketchId, IReadOnlyList<SketchEntity> entities, bool close) =>
        (await UpdateSketchAsync(sketchId, entities, SketchUpdateMode.Append, [])).Notes;

    public async Task<(IReadOnlyList<string> Notes, IReadOnlyList<(string Name, double? Reached)> Dimensions, SketchConstraintState? State)>
        AddDimensionedEntitiesAsync(string sketchId, IReadOnlyList<SketchEntity> entities, IReadOnlyList<SketchDimension> dimensions) =>
        await UpdateSketchAsync(sketchId, entities, SketchUpdateMode.Append, dimensions) is var r ? (r.Notes, r.Dimensions, r.ConstraintsState) : default;

    /// <summary>Определённость эскиза не читается — null.</summary>
    public Task<(int Removed, int Added, IReadOnlyList<(string Name, double? Reached)> Dimensions, SketchConstraintState? ConstraintsState,
        IReadOnlyList<string> Notes)> UpdateSketchAsync(string sketchId, IReadOnlyList<SketchEntity> entities, SketchUpdateMode mode, IReadOnlyList<SketchDimension> dimensions) =>
        OnPart(_ =>
        {
            ISketch sketch = Resolve<ISketch>(sketchId);
            IDrawingContainer content = sketch.BeginEdit();
            // Replace deletes every existing object first; Append keeps them, so Removed is 0.
            IDrawingObject[] old = mode == SketchUpdateMode.Replace ? content.Objects : [];
            foreach (IDrawingObject o in old) o.Delete();
            List<string> notes = [];
            // SketchDrawing.Dimension gets the entities and dimensions, fills notes, and returns
            // the reached values.
            var reached = SketchDrawing.Dimension(content, entities, dimensions, notes);
            sketch.EndEdit();
            return (old.Length, entities.Count, reached, (SketchConstraintState?)null, (IReadOnlyList<string>)notes);
        });

    public Task<SketchDescription> DescribeSketchAsync(string sketchId) => OnPart(_ =>
    {
        ISketch sketch = Resolve<ISketch>(sketchId);
        // BeginEdit is needed to read the objects. Editing ends again only if the sketch was
        // closed on entry, so an open sketch stays open. Dimension objects are left out of the
        // shapes.
        bool closed = !sketch.IsEditing;
        var shapes = sketch.BeginEdit().Objects.Where(o => o.DrawingObjectType != DrawingObjectTypeEnum.ksDrDimension).ToList();
        if (closed) sketch.EndEdit();
        var (box, complete) = SketchDrawing.Gabarit(shapes);
        return new SketchDescription([.. shapes.Select(SketchDrawing.Describe)], box?.X1, box?.Y1, box?.X2, box?.Y2, complete, closed);
    });

    public Task<TextMetrics> MeasureTextAsync(SketchEntity text) => InFragment((content, _) =>
    {
        // The text is placed at the origin in a throwaway fragment, so its gabarit gives the
        // extent as drawn.
        IDrawingText t = content.AddText(0, 0, text.Text!, text.Height, text.FontName, text.WidthFactor, text.Bold, text.Italic, 0);
        t.GetGabarit(out double x1, out double y1, out double x2, out double y2);
        return new TextMetrics(x1, y1, x2, y2, t.TextLength);
    });

    public Task<FragmentResult> CreateFragmentAsync(IReadOnlyList<SketchEntity> entities, string path)
    {
        // The path is checked before the session call; the file need not exist yet.
        string full = FragmentPath(path, false);
        return InFragment((content, doc) =>
        {
            List<string> notes = [];
            SketchDrawing.Draw(content, entities, notes);
            var (box, _) = SketchDrawing.Gabarit(content.Objects);
            Directory.CreateDirectory(Path.GetDirectoryName(full)!);
            // A note without ⚠ counts as an error and stops the save before SaveAs runs; ⚠ notes
            // are only warnings. SaveAs returning false also throws.
            if (notes.Any(n => !n.Contains('⚠')) || !doc.SaveAs(full))
                throw new InvalidOperationException($"Фрагмент «{full}» не сохранён. {string.Join("; ", notes)}");
            // A fragment with no box reports zeros.
            return new FragmentResult(full, content.Objects.Length, box?.X1 ?? 0, box?.Y1 ?? 0, box?.X2 ?? 0, box?.Y2 ?? 0);
        });
    }

    public Task<FragmentPlaceResult> PlaceFragmentAsync(
        string path, double x, double y, double angle, double scale, FragmentPlaceMode mode, string? name, bool mirror)
    {
        string full = FragmentPath(path, true);
        // !(scale > 0) also rejects NaN, and infinity is rejected by IsFinite.
        if (!(scale > 0) || !double.IsFinite(scale) || mirror && mode == FragmentPlaceMode.Explode)
            throw new ArgumentException("scale — число больше нуля; mirror не сочетается с mode=explode.");
        return _session.RunAsync(app =>
        {
            IDrawingContainer content = (app.ActiveDocument as IKompasDocument2D)?.ActiveContainer ?? throw new InvalidOperationException(
                "Активный документ — не чертёж и не фрагмент: вставка идёт в 2D-документ (document_create type=drawing|fragment).");
            // The cast maps by numeric value, so each FragmentPlaceMode value must equal the
            // matching ksInsertFragmentModeEnum value.
            content.InsertFragment(full, x, y, angle, scale, mirror, (ksInsertFragmentModeEnum)mode, name);
            return new FragmentPlaceResult(full, mode, SketchDrawing.Contents(content.Objects));
        });
    }

    private Task<T> OnPart<T>(Func<IPart7, T> work) => _session.RunAsync(app => work(ActiveModel.Part(app)));

    private Task<T> InFragment<T>(Func<IDrawingContainer, IKompasDocument, T> work) => _session.RunAsync(app =>
    {
        // The new fragment document is closed without saving, even when the work throws.
        var doc = (IKompasDocument2D)app.Documents.Add(DocumentTypeEnum.ksDocumentFragment, false);
        try { return work(doc.ActiveContainer, doc); }
        finally { doc.Close(DocumentCloseOptions.kdDoNotSaveChanges); }
    });

    private AuxPlaneSketch NewSketch(IPart7 part, object basis, string? name)
    {
        var sketch = (ISketch)part.NewFeature(o3d_sketch);
        sketch.BaseObjects = [basis];
        if (!string.IsNullOrWhiteSpace(name)) sketch.Name = name.Trim();
        // The basis is a plane object, a face index or a point, and the label passed to Build
        // names which input failed. The returned vector is Placement entries 9–11.
        Build(sketch, basis is int ? "faceIndex" : basis is double[] ? "x,y,z" : "plane");
        double[] p = sketch.Placement;
        return new(Register("sk_", sketch), new(p[9], p[10], p[11]));
    }

    private static IFeature7 NewPlane(IPart7 part, ksObj3dTypeEnum type, object[] basis, string parameter,
        FeatureLinkReport? report, ksDirectionTypeEnum direction, params (string Note, ParameterInput Input)[] sizes)
    {
        // Sizes are written before Create, so an expression offset is linked when the plane is
        // built. A failed Create throws an ArgumentException named after the input.
        IFeature7 plane = part.NewFeature(type);
        (plane.BaseObjects, plane.Direction) = (basis, direction);
        Size(plane, report, sizes);
        Build(plane, parameter);
        return plane;
    }

    private static void Build(IFeature7 feature, string parameter)
    {
        if (!feature.Create()) throw new ArgumentException($"{parameter}: КОМПАС не построил «{feature.Name}»: {feature.Error}", parameter);
    }

    /// <summary>
    /// Base planes map to default objects by offset from o3d_planeXOY, so BasePlane's order must
    /// follow theirs.
    /// </summary>
    private static object PlaneOf(IPart7 part, BasePlane plane) => part.DefaultObject(o3d_planeXOY + (int)plane);

    private static string FragmentPath(string path, bool mustExist) =>
        path?.Trim() is not { } p || !p.EndsWith(".frw", StringComparison.OrdinalIgnoreCase)
            ? throw new ArgumentException($"path='{path}': нужен файл фрагмента *.frw.", nameof(path))
            : !mustExist || File.Exists(p) ? Path.GetFullPath(p) : throw new ArgumentException($"path: файла «{Path.GetFullPath(p)}» нет.", nameof(path));
}
