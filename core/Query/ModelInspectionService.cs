/*
 * Reads the active model: describe_model sections, single faces and edges, face centre points,
 * body names, and measurements between two targets. Each public method wraps its work in
 * session.RunAsync. Component indices go through ModelGeometry.Part. Measure targets become model
 * objects through Resolve and Pick before the document measures them.
 */
using Kompas.Mcp.Core.Documents;
using Kompas6Constants;
using KompasAPI7;
using static Kompas.Mcp.Core.Query.InspectionText;
using static Kompas.Mcp.Core.Query.ModelDescription;
using static Kompas.Mcp.Core.Query.ModelGeometry;

namespace Kompas.Mcp.Core.Query;

/// <summary>Осмотр активной модели без правки и пересборки.</summary>
public sealed class ModelInspectionService(KompasSession session)
{
    public Task<ModelDescription> DescribeModelAsync(ModelSections sections, int? component = null, CancellationToken ct = default) => session.RunAsync(app =>
    {
        IKompasDocument3D doc = ActiveModel.Document(app);
        IPart7 part = Part(app, component);
        IBody7[] bodies = part.ResultBodies;
        bool Wants(ModelSections s) => sections.HasFlag(s);
        // components, mates and embodiments belong to the assembly, not to its component
        bool Top(ModelSections s) => Wants(s) && component is null;
        // The feature tree is read once when Tree or Errors is wanted, because Errors is filtered
        // from it. That is what makes tree! below non-null.
        TreeNode[]? tree = Wants(ModelSections.Tree) || Wants(ModelSections.Errors)
            ? [.. part.Features.Select((f, i) => new TreeNode(i, f.Name, f.Excluded, f.Error,
                [.. f.Variables.Select(v => new Parameter(v.Name, v.ParameterNote, v.Expression, v.Value))]))]
            : null;
        // Topology counts faces and edges by kind across all result bodies.
        bool topology = Wants(ModelSections.Topology);
        // An empty part name falls back to the document name, and a component is never reported as
        // an assembly. Box needs at least one body. Mass depends only on its flag, because the is
        // var pattern always matches.
        return new ModelDescription(part.Name.Length > 0 ? part.Name : doc.Name,
            IsAssembly: component is null && doc.DocumentType == DocumentTypeEnum.ksDocumentAssembly,
            NeedsRebuild: part.NeedRebuild,
            Box: Wants(ModelSections.Box) && bodies.Length > 0 ? Box(bodies) : null,
            Mass: Wants(ModelSections.Mass) && part.MassInertiaParam is var m ? new(m.Volume, m.Mass, m.Area, (m.Xc, m.Yc, m.Zc), part.Density) : null,
            Bodies: Wants(ModelSections.Bodies) ? [.. bodies.Select((b, i) => new BodyPassport(i, b.Name, b.Volume, Box([b])))] : null,
            FaceTypes: topology ? Faces(part).CountBy(f => Kind(f.SurfaceType)).ToDictionary() : null,
            EdgeTypes: topology ? Edges(part).CountBy(e => Kind(e.CurveType)).ToDictionary() : null,
            Tree: Wants(ModelSections.Tree) ? tree : null,
            Variables: Wants(ModelSections.Variables) ? [.. part.Variables.Select(v => new Parameter(v.Name, v.Note, v.Expression, v.Value))] : null,
            Errors: Wants(ModelSections.Errors) ? [.. tree!.Where(n => n.Error.Length > 0)] : null,
            Components: Top(ModelSections.Components) ? Assemblies.AssemblyService.Components(part) : null,
            Mates: Top(ModelSections.Mates) ? Assemblies.AssemblyService.Mates(part) : null,
            Embodiments: Top(ModelSections.Embodiments) ? Embodiments.EmbodimentService.Entries(part) : null);
    }, ct);

    public Task<MeasureResult> MeasureAsync(MeasureTarget first, MeasureTarget second) => session.RunAsync(app =>
    {
        IKompasDocument3D doc = ActiveModel.Document(app);
        // Both targets are resolved before measuring. An angle reported as NaN becomes null, which
        // the text renders as undefined.
        IMeasureResult7 r = doc.Measure(Resolve(app, doc, first), Resolve(app, doc, second));
        return new MeasureResult(r.Distance, double.IsNaN(r.Angle) ? null : r.Angle, P(r.Point1), P(r.Point2));
    });

    public Task<FaceDetail> DescribeFaceAsync(int index, int? component = null) => session.RunAsync(app =>
        Face(At(Faces(Part(app, component)), index, "Грани"), index));

    public Task<EdgeDetail> DescribeEdgeAsync(int index, int? component = null) => session.RunAsync(app =>
    {
        IPart7 part = Part(app, component);
        return Edge(At(Edges(part), index, "Ребра"), index, Faces(part));
    });

    /// <summary>Центр плоской грани; у кривой — точка на ней (центр на оси).</summary>
    public Task<(double X, double Y, double Z)> FaceCenterPointAsync(int index) => session.RunAsync(app =>
    {
        IFace7 f = At(Faces(ActiveModel.Part(app)), index, "Грани");
        // Unlike the other lookups, this one takes no component and always indexes the active
        // part.
        return P(f.SurfaceType == ksSurfaceTypeEnum.ksPlane ? f.Centre : f.PointOnFace);
    });

    /// <summary>
    /// Names come in ResultBodies order, so a name's list position is its body index.
    /// </summary>
    public Task<IReadOnlyList<string>> ListBodiesAsync() => session.RunAsync<IReadOnlyList<string>>(app => [.. ActiveModel.Part(app).ResultBodies.Select(b => b.Name)]);

    private static object Resolve(IApplication app, IKompasDocument3D doc, MeasureTarget t)
    {
        IPart7 part = Part(app, t.Component);
        // a component is measured where it stands, against the assembly's origin, axes and planes
        IBody7[] bodies = part.PlacedBodies;
        // Index! for edges and vertices relies on Parse requiring an index for them, and origin
        // becomes a zero-filled point. For an axis, the last letter of the kind is an offset from
        // o3d_axisOX: axis_z adds 2, which assumes the axis members follow in x, y, z order.
        return t.Kind switch
        {
            "face" => Pick(doc, bodies.SelectMany(b => b.Faces).ToArray(), t, "Грани"),
            "body" => Pick(doc, bodies, t, "Тела"),
            "edge" => At(bodies.SelectMany(b => b.Edges).ToArray(), t.Index!.Value, "Ребра"),
            "vertex" => At(bodies.SelectMany(b => b.Vertices).ToArray(), t.Index!.Value, "Вершины"),
            "origin" => new double[3],
            _ => part.DefaultObject(t.Kind switch
            {
                "plane_xy" => ksObj3dTypeEnum.o3d_planeXOY,
                "plane_xz" => ksObj3dTypeEnum.o3d_planeXOZ,
                "plane_yz" => ksObj3dTypeEnum.o3d_planeYOZ,
                _ => ksObj3dTypeEnum.o3d_axisOX + (t.Kind[^1] - 'x'),
            }),
        };
    }

    private static object Pick<T>(IKompasDocument3D doc, T[] items, MeasureTarget t, string what) where T : class
    {
        // A given index wins. Otherwise the point is measured against every item and the nearest
        // one is taken.
        if (t.Index is { } i) return At(items, i, what);
        var (x, y, z) = t.Point!.Value;
        var (item, d) = items.Select(o => (o, doc.Measure(o, new[] { x, y, z }).Distance)).OrderBy(p => p.Distance).FirstOrDefault();
        // Only an item within 0.01 mm counts as lying at the point. One at 0.004 mm is returned,
        // while one at 0.5 mm raises an error naming its index so that it can be passed instead.
        return item is not null && d <= 0.01 ? item : throw new ArgumentException(item is null ? $"{what}: в модели их нет."
            : Inv($"{what} в точке ({x}, {y}, {z}) нет: ближайший объект [{Array.IndexOf(items, item)}] в {d:F3} мм — укажите индекс."));
    }
}
