using System.Globalization;
using System.Runtime.InteropServices;
using Kompas.Mcp.Core.Documents;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>
/// Построение в активной детали КОМПАС: эскизы, фрагменты, операции. Хендлы «sk_…»/«op_…»
/// живут до смены активного документа.
/// </summary>
public sealed partial class PartModeler
{
    private readonly KompasSession _session;

    // Хендл → объект КОМПАС (эскиз, операция). Номера не сбрасываются: хендл прежнего документа
    // не совпадёт с новым, а честно окажется неживым.
    private readonly Dictionary<string, object> _handles = [];
    private int _counter;

    public PartModeler(KompasSession session)
    {
        _session = session;
    }

    /// <summary>Забыть хендлы: активный документ сменится. Вызывается в потоке КОМПАС.</summary>
    public void ResetOnSta()
    {
        lock (_handles) _handles.Clear();
    }

    /// <summary>Живые хендлы сессии — подсказка к ошибке хендла.</summary>
    public string DescribeLiveHandles()
    {
        lock (_handles)
            return _handles.Count == 0
                ? "Живых хендлов нет: они сбрасываются при смене активного документа — постройте эскиз заново."
                : "Живые хендлы: " + string.Join(", ", _handles.Keys) + ".";
    }

    /// <summary>Новый хендл «sk_…» эскиза.</summary>
    internal string RegisterSketch(object sketch) => Register("sk_", sketch);

    /// <summary>Новый хендл «op_…» операции.</summary>
    internal string RegisterFeature(object feature) => Register("op_", feature);

    /// <summary>Объект по живому хендлу нужного вида; иначе <see cref="BuildHandleInputException"/>.</summary>
    internal T Resolve<T>(string handle) where T : class
    {
        object? found;
        lock (_handles) _handles.TryGetValue(handle, out found);
        return found switch
        {
            T target => target,
            null => throw new BuildHandleInputException(
                $"«{handle}» — не живой хендл: хендлы сбрасываются при смене активного документа и удалении объекта."),
            _ => throw new BuildHandleInputException(
                $"«{handle}» — хендл не того вида: здесь нужен {(handle.StartsWith("sk_", StringComparison.Ordinal) ? "хендл операции «op_…»" : "хендл эскиза «sk_…»")}."),
        };
    }

    /// <summary>Забыть хендл удалённого объекта.</summary>
    internal void Forget(string handle)
    {
        lock (_handles) _handles.Remove(handle);
    }

    private string Register(string prefix, object target)
    {
        lock (_handles)
        {
            string handle = prefix + ++_counter;
            _handles[handle] = target;
            return handle;
        }
    }

    /// <summary>Значения выражений по переменным документа, в порядке списка.</summary>
    public Task<IReadOnlyList<double>> EvaluateAsync(IReadOnlyList<(string Name, ParameterInput Input)> expressions) =>
        _session.RunAsync(app => Evaluate(ActiveModel.Part(app), expressions));

    /// <summary>Значения размеров, в порядке списка.</summary>
    public Task<IReadOnlyList<double>> ResolveDimensionValuesAsync(IReadOnlyList<SketchDimension> dimensions) =>
        dimensions.All(d => !d.Value.IsExpression)
            ? Task.FromResult<IReadOnlyList<double>>([.. dimensions.Select(d => d.Value.Value)])
            : EvaluateAsync([.. dimensions.Select((d, i) => ($"dimensions[{i}].value", d.Value))]);

    public Task<string> OpenSketchAsync(BasePlane plane, string? name) =>
        _session.RunAsync(app => NewSketch(ActiveModel.Part(app), PlaneOf(ActiveModel.Part(app), plane), name).Handle);

    public Task<string> OpenSketchOnOffsetPlaneAsync(
        BasePlane plane, ParameterInput offset, bool forward, string? name,
        CancellationToken ct = default, FeatureLinkReport? report = null) =>
        _session.RunAsync(app =>
        {
            IPart7 part = ActiveModel.Part(app);
            IFeature7 aux = NewPlane(part, ksObj3dTypeEnum.o3d_planeOffset, [PlaneOf(part, plane)], [("Смещение", offset)], "offset", report,
                forward ? ksDirectionTypeEnum.dtNormal : ksDirectionTypeEnum.dtReverse);
            return NewSketch(part, aux, name).Handle;
        }, ct);

    public Task<AuxPlaneSketch> OpenSketchOnAnglePlaneAsync(
        BasePlane plane, ParameterInput angle, AuxPlaneAxis? axis, string? name,
        CancellationToken ct = default, FeatureLinkReport? report = null) =>
        _session.RunAsync(app =>
        {
            IPart7 part = ActiveModel.Part(app);
            // Без planeAxis — первая ось в имени плоскости: X у XOY и XOZ, Y у YOZ.
            char letter = axis?.Coordinate ?? plane.ToString()[0];
            object around = axis?.Edge is { } edge ? edge
                : part.DefaultObject(ksObj3dTypeEnum.o3d_axisOX + (letter - 'X'));
            IFeature7 aux = NewPlane(part, ksObj3dTypeEnum.o3d_planeAngle, [PlaneOf(part, plane), around], [("Угол", angle)], "planeAngle", report);
            return NewSketch(part, aux, name).Result;
        }, ct);

    public Task<AuxPlaneSketch> OpenSketchOnThreePointsAsync(IReadOnlyList<Point3d> points, string? name) =>
        _session.RunAsync(app =>
        {
            IPart7 part = ActiveModel.Part(app);
            IFeature7 aux = NewPlane(part, ksObj3dTypeEnum.o3d_plane3Points, [.. points.Select(p => new[] { p.X, p.Y, p.Z })], [], "planePoints", null);
            return NewSketch(part, aux, name).Result;
        });

    public Task<string> OpenSketchOnFaceIndexAsync(int faceIndex, string? name) =>
        _session.RunAsync(app => NewSketch(ActiveModel.Part(app), faceIndex, name).Handle);

    public Task<string> OpenSketchOnFaceAsync(double x, double y, double z, string? name) =>
        _session.RunAsync(app => NewSketch(ActiveModel.Part(app), new[] { x, y, z }, name).Handle);

    public Task CloseSketchAsync(string sketchId) => _session.RunAsync(_ =>
    {
        ISketch sketch = Resolve<ISketch>(sketchId);
        if (sketch.IsEditing) sketch.EndEdit();
    });

    /// <summary>Построить примитивы в открытом эскизе; заметки — что КОМПАС поправил или не принял.</summary>
    public Task<IReadOnlyList<string>> AddEntitiesAsync(string sketchId, IReadOnlyList<SketchEntity> entities, bool close) =>
        _session.RunAsync<IReadOnlyList<string>>(_ =>
        {
            ISketch sketch = Resolve<ISketch>(sketchId);
            List<string> notes = [];
            SketchDrawing.Draw(sketch.BeginEdit(), entities, notes);
            if (close) sketch.EndEdit();
            return notes;
        });

    /// <summary>Примитивы и размеры одним заходом, эскиз закрывается.</summary>
    public Task<(IReadOnlyList<string> Notes, IReadOnlyList<(string Name, double? Reached)> Dimensions, SketchConstraintState? State)>
        AddDimensionedEntitiesAsync(string sketchId, IReadOnlyList<SketchEntity> entities, IReadOnlyList<SketchDimension> dimensions) =>
        _session.RunAsync(_ =>
        {
            ISketch sketch = Resolve<ISketch>(sketchId);
            List<string> notes = [];
            var reached = SketchDrawing.Dimension(sketch.BeginEdit(), entities, dimensions, notes);
            sketch.EndEdit();
            return ((IReadOnlyList<string>)notes, reached, (SketchConstraintState?)null);
        });

    public Task<SketchUpdateResult> UpdateSketchAsync(
        string sketchId, IReadOnlyList<SketchEntity> entities, SketchUpdateMode mode, IReadOnlyList<SketchDimension> dimensions) =>
        _session.RunAsync(_ =>
        {
            ISketch sketch = Resolve<ISketch>(sketchId);
            IDrawingContainer content = sketch.BeginEdit();
            IDrawingObject[] old = mode == SketchUpdateMode.Replace ? content.Objects : [];
            foreach (IDrawingObject o in old) o.Delete();
            List<string> notes = [];
            var reached = SketchDrawing.Dimension(content, entities, dimensions, notes);
            sketch.EndEdit();
            return new SketchUpdateResult(old.Length, entities.Count, reached, null, notes);
        });

    public Task<SketchDescription> DescribeSketchAsync(string sketchId) => _session.RunAsync(_ =>
    {
        ISketch sketch = Resolve<ISketch>(sketchId);
        bool wasClosed = !sketch.IsEditing;
        IDrawingObject[] objects = sketch.BeginEdit().Objects;
        var shapes = objects.Where(o => o.DrawingObjectType != DrawingObjectTypeEnum.ksDrDimension).ToList();
        var (box, complete) = SketchDrawing.Gabarit(shapes);
        if (wasClosed) sketch.EndEdit();
        return new SketchDescription([.. shapes.Select(SketchDrawing.Describe)],
            box?.X1, box?.Y1, box?.X2, box?.Y2, complete, wasClosed);
    });

    public Task<TextMetrics> MeasureTextAsync(SketchEntity text) => _session.RunAsync(app =>
    {
        // Надпись меряется во временном невидимом фрагменте: активный документ не трогается.
        var doc = (IKompasDocument2D)app.Documents.Add(DocumentTypeEnum.ksDocumentFragment, false);
        try
        {
            IDrawingText t = doc.ActiveContainer.AddText(0, 0, text.Text!, text.Height, text.FontName, text.WidthFactor, text.Bold, text.Italic, 0);
            return t.GetGabarit(out double x1, out double y1, out double x2, out double y2)
                ? new TextMetrics(x1, y1, x2, y2, t.TextLength)
                : new TextMetrics(0, 0, 0, 0, t.TextLength);
        }
        finally
        {
            doc.Close(DocumentCloseOptions.kdDoNotSaveChanges);
        }
    });

    public Task<FragmentResult> CreateFragmentAsync(IReadOnlyList<SketchEntity> entities, string path)
    {
        string full = FragmentPath(path, mustExist: false);
        return _session.RunAsync(app =>
        {
            var doc = (IKompasDocument2D)app.Documents.Add(DocumentTypeEnum.ksDocumentFragment, false);
            try
            {
                List<string> notes = [];
                SketchDrawing.Draw(doc.ActiveContainer, entities, notes);
                if (notes.Count > 0) throw new InvalidOperationException("Фрагмент не построен: " + string.Join("; ", notes));
                IDrawingObject[] objects = doc.ActiveContainer.Objects;
                var (box, _) = SketchDrawing.Gabarit(objects);
                Directory.CreateDirectory(Path.GetDirectoryName(full)!);
                if (!doc.SaveAs(full)) throw new InvalidOperationException($"КОМПАС не сохранил фрагмент в «{full}».");
                return new FragmentResult(full, objects.Length, box?.X1 ?? 0, box?.Y1 ?? 0, box?.X2 ?? 0, box?.Y2 ?? 0);
            }
            finally
            {
                doc.Close(DocumentCloseOptions.kdDoNotSaveChanges);
            }
        });
    }

    public Task<FragmentPlaceResult> PlaceFragmentAsync(
        string path, double x, double y, double angle, double scale, FragmentPlaceMode mode, string? name, bool mirror)
    {
        string full = FragmentPath(path, mustExist: true);
        if (!(scale > 0) || !double.IsFinite(scale))
            throw new ArgumentException($"scale={scale}: масштаб — число больше нуля.", nameof(scale));
        if (mirror && mode == FragmentPlaceMode.Explode)
            throw new ArgumentException("mirror не сочетается с mode=explode: россыпь вставляется как есть.", nameof(mirror));
        return _session.RunAsync(app =>
        {
            if (app.ActiveDocument is not IKompasDocument2D doc)
                throw new InvalidOperationException("Активный документ — не чертёж и не фрагмент: вставка фрагмента идёт в 2D-документ (document_create type=drawing|fragment).");
            IDrawingContainer content = doc.ActiveContainer;
            content.InsertFragment(full, x, y, angle, scale, mirror, (ksInsertFragmentModeEnum)(int)mode, name);
            return new FragmentPlaceResult(full, mode, SketchDrawing.Contents(content.Objects));
        });
    }

    /// <summary>Значения выражений через пробную переменную модели: её выражение КОМПАС вычисляет сам.</summary>
    private static IReadOnlyList<double> Evaluate(IPart7 part, IReadOnlyList<(string Name, ParameterInput Input)> expressions)
    {
        if (expressions.All(e => !e.Input.IsExpression)) return [.. expressions.Select(e => e.Input.Value)];
        IVariable7 probe = part.AddVariable("mcp_probe_", 0, "");
        try
        {
            return [.. expressions.Select(e =>
            {
                if (!e.Input.IsExpression) return e.Input.Value;
                try
                {
                    probe.Expression = e.Input.Expression!;
                }
                catch (COMException ex)
                {
                    throw new ArgumentException(
                        $"{e.Name}: выражение «{e.Input.Expression}» не вычисляется: {ex.Message} Переменные заводит set_variable — help(topic=\"parameter-expressions\").");
                }
                return probe.Value;
            })];
        }
        finally
        {
            probe.Delete();
        }
    }

    private (string Handle, AuxPlaneSketch Result) NewSketch(IPart7 part, object basis, string? name)
    {
        var sketch = (ISketch)part.NewFeature(ksObj3dTypeEnum.o3d_sketch);
        sketch.BaseObjects = [basis];
        if (!string.IsNullOrWhiteSpace(name)) sketch.Name = name.Trim();
        Build(sketch, basis is int ? "faceIndex" : basis is double[] { Length: 3 } ? "x,y,z" : "plane");
        string handle = RegisterSketch(sketch);
        double[] p = sketch.Placement;
        return (handle, new AuxPlaneSketch(handle, new Point3d(p[9], p[10], p[11])));
    }

    private static IFeature7 NewPlane(IPart7 part, ksObj3dTypeEnum type, object[] basis, (string Note, ParameterInput Input)[] sizes,
        string parameter, FeatureLinkReport? report, ksDirectionTypeEnum direction = ksDirectionTypeEnum.dtNormal)
    {
        IFeature7 plane = part.NewFeature(type);
        plane.BaseObjects = basis;
        plane.Direction = direction;
        Size(plane, report, sizes);
        Build(plane, parameter);
        return plane;
    }

    /// <summary>Добавить узел в дерево; не построился — убрать его и ответить ошибкой входа.</summary>
    private static void Build(IFeature7 feature, string parameter)
    {
        if (feature.Create()) return;
        (string error, string what) = (feature.Error, feature.Name);
        feature.Delete();
        throw new ArgumentException($"{parameter}: КОМПАС не построил «{what}»: {error}", parameter);
    }

    private static object PlaneOf(IPart7 part, BasePlane plane) => part.DefaultObject(plane switch
    {
        BasePlane.XOY => ksObj3dTypeEnum.o3d_planeXOY,
        BasePlane.XOZ => ksObj3dTypeEnum.o3d_planeXOZ,
        _ => ksObj3dTypeEnum.o3d_planeYOZ,
    });

    private static string FragmentPath(string path, bool mustExist)
    {
        if (string.IsNullOrWhiteSpace(path) || !path.Trim().EndsWith(".frw", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException($"path='{path}': нужен файл фрагмента *.frw.", nameof(path));
        string full = Path.GetFullPath(path.Trim());
        return !mustExist || File.Exists(full) ? full : throw new ArgumentException($"path: файла «{full}» нет.", nameof(path));
    }
}
