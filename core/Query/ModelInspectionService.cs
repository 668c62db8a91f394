using Kompas.Mcp.Core.Documents;
using Kompas6Constants;
using KompasAPI7;
using static Kompas.Mcp.Core.Query.InspectionText;
using static Kompas.Mcp.Core.Query.ModelDescription;

namespace Kompas.Mcp.Core.Query;

/// <summary>Осмотр активной модели и её геометрии без правки и пересборки.</summary>
public sealed class ModelInspectionService(KompasSession session)
{
    /// <summary>Насколько точка может отстоять от грани или тела, чтобы указывать на них, мм.</summary>
    private const double PointTolerance = 0.01;

    private readonly KompasSession _session = session;

    /// <summary>Запрошенные разделы активного документа или компонента сборки.</summary>
    public Task<ModelDescription> DescribeModelAsync(ModelSections sections, int? component = null, CancellationToken ct = default)
        => _session.RunAsync(app =>
        {
            IKompasDocument3D doc = ActiveModel.Document(app);
            IPart7 part = ModelGeometry.Part(app, component);
            IBody7[] bodies = part.ResultBodies;
            bool Wants(ModelSections s) => sections.HasFlag(s);
            var tree = Wants(ModelSections.Tree) || Wants(ModelSections.Errors)
                ? part.Features.Select((f, i) => new TreeNode(i, f.Name, f.Excluded, f.Error,
                    [.. f.Variables.Select(v => new Parameter(v.Name, v.ParameterNote, v.Expression, v.Value))])).ToList()
                : null;
            var mass = Wants(ModelSections.Mass) ? part.MassInertiaParam : null;
            IFace7[]? faces = Wants(ModelSections.Topology) ? ModelGeometry.Faces(part) : null;
            IEdge7[]? edges = Wants(ModelSections.Topology) ? ModelGeometry.Edges(part) : null;
            return new ModelDescription
            {
                Name = part.Name.Length > 0 ? part.Name : doc.Name,
                IsAssembly = component is null && doc.DocumentType == DocumentTypeEnum.ksDocumentAssembly,
                NeedsRebuild = part.NeedRebuild,
                Box = Wants(ModelSections.Box) && bodies.Length > 0 ? ModelGeometry.Box(bodies) : null,
                Mass = mass is null ? null : new MassInfo(mass.Volume, mass.Mass, mass.Area, (mass.Xc, mass.Yc, mass.Zc), part.Density),
                Bodies = Wants(ModelSections.Bodies)
                    ? [.. bodies.Select((b, i) => new BodyPassport(i, b.Name, b.Volume, ModelGeometry.Box([b])))]
                    : null,
                FaceTypes = faces?.GroupBy(f => ModelGeometry.Type(f.SurfaceType)).ToDictionary(g => g.Key, g => g.Count()),
                EdgeTypes = edges?.GroupBy(e => ModelGeometry.Type(e.CurveType)).ToDictionary(g => g.Key, g => g.Count()),
                Tree = Wants(ModelSections.Tree) ? tree : null,
                Variables = Wants(ModelSections.Variables)
                    ? [.. part.Variables.Select(v => new Parameter(v.Name, v.Note, v.Expression, v.Value))]
                    : null,
                Errors = Wants(ModelSections.Errors) ? [.. tree!.Where(n => n.Error.Length > 0)] : null,
                Components = Wants(ModelSections.Components) && component is null ? [] : null,
                Mates = Wants(ModelSections.Mates) && component is null ? [] : null,
                Embodiments = Wants(ModelSections.Embodiments) && component is null ? [] : null,
            };
        }, ct);

    /// <summary>Минимальное расстояние и угол между двумя объектами.</summary>
    public Task<MeasureResult> MeasureAsync(MeasureTarget first, MeasureTarget second) => _session.RunAsync(app =>
    {
        IKompasDocument3D doc = ActiveModel.Document(app);
        IMeasureResult7 r = doc.Measure(Resolve(app, doc, first), Resolve(app, doc, second));
        return new MeasureResult(r.Distance, double.IsNaN(r.Angle) ? null : r.Angle, ModelGeometry.P(r.Point1), ModelGeometry.P(r.Point2));
    });

    /// <summary>Грань по индексу подробно.</summary>
    public Task<FaceDetail> DescribeFaceAsync(int index, int? component = null) => _session.RunAsync(app =>
        ModelGeometry.Face(ModelGeometry.At(ModelGeometry.Faces(ModelGeometry.Part(app, component)), index, "Грани"), index));

    /// <summary>Ребро по индексу подробно.</summary>
    public Task<EdgeDetail> DescribeEdgeAsync(int index, int? component = null) => _session.RunAsync(app =>
    {
        IPart7 part = ModelGeometry.Part(app, component);
        return ModelGeometry.Edge(ModelGeometry.At(ModelGeometry.Edges(part), index, "Ребра"), index, ModelGeometry.Faces(part));
    });

    /// <summary>Точка на грани по индексу — для построений «в центре грани».</summary>
    public Task<(double X, double Y, double Z)> FaceCenterPointAsync(int index) => _session.RunAsync(app =>
    {
        IFace7 face = ModelGeometry.At(ModelGeometry.Faces(ActiveModel.Part(app)), index, "Грани");
        // a plane's centre lies in its plane; a curved face's centre is on its axis, off the face
        return ModelGeometry.P(face.SurfaceType == ksSurfaceTypeEnum.ksPlane ? face.Centre : face.PointOnFace);
    });

    /// <summary>Тела активной модели.</summary>
    public Task<IReadOnlyList<BodyInfo>> ListBodiesAsync() => _session.RunAsync<IReadOnlyList<BodyInfo>>(app =>
        [.. ActiveModel.Part(app).ResultBodies.Select((b, i) => new BodyInfo(i, b.Name))]);

    /// <summary>Объект KompasAPI7 для измерения: по индексу, по точке (ближайший, если на нём) или базовый.</summary>
    private static object Resolve(IApplication app, IKompasDocument3D doc, MeasureTarget target)
    {
        IPart7 part = ModelGeometry.Part(app, target.Component);
        return target.Kind switch
        {
            "face" => Pick(doc, ModelGeometry.Faces(part), target, "Грани"),
            "body" => Pick(doc, part.ResultBodies, target, "Тела"),
            "edge" => ModelGeometry.At(ModelGeometry.Edges(part), target.Index!.Value, "Ребра"),
            "vertex" => ModelGeometry.At(ModelGeometry.Vertices(part), target.Index!.Value, "Вершины"),
            "origin" => new double[] { 0, 0, 0 },
            "axis_x" => part.DefaultObject(ksObj3dTypeEnum.o3d_axisOX),
            "axis_y" => part.DefaultObject(ksObj3dTypeEnum.o3d_axisOY),
            "axis_z" => part.DefaultObject(ksObj3dTypeEnum.o3d_axisOZ),
            "plane_xy" => part.DefaultObject(ksObj3dTypeEnum.o3d_planeXOY),
            "plane_xz" => part.DefaultObject(ksObj3dTypeEnum.o3d_planeXOZ),
            _ => part.DefaultObject(ksObj3dTypeEnum.o3d_planeYOZ),
        };
    }

    private static object Pick<T>(IKompasDocument3D doc, T[] items, MeasureTarget target, string what) where T : notnull
    {
        if (target.Index is { } i) return ModelGeometry.At(items, i, what);
        var (x, y, z) = target.Point!.Value;
        double[] point = [x, y, z];
        var nearest = items.Select(item => (item, d: doc.Measure(item, point).Distance)).OrderBy(p => p.d).ToList();
        return nearest.Count > 0 && nearest[0].d <= PointTolerance ? nearest[0].item
            : throw new ArgumentException(nearest.Count == 0 ? $"{what}: в модели их нет."
                : FormattableString.Invariant($"{what} в точке ({x}, {y}, {z}) нет: ближайший объект [{Array.IndexOf(items, nearest[0].item)}] в {nearest[0].d:F3} мм — укажите индекс."));
    }
}
