using Kompas.Mcp.Core.Documents;
using Kompas.Mcp.Core.Modeling;
using KompasAPI7;

namespace Kompas.Mcp.Core.Query;

/// <summary>Списки граней и рёбер для адресации и короткая сводка активной модели.</summary>
public sealed class QueryService(KompasSession session)
{
    private readonly KompasSession _session = session;

    /// <summary>Грани под отбор; подробности — только если их не больше <paramref name="detailLimit"/>.</summary>
    public Task<IReadOnlyList<FaceInfo>> ListFacesAsync(FaceFilter filter, int detailLimit, int? component = null)
    {
        filter.Validate();
        return _session.RunAsync<IReadOnlyList<FaceInfo>>(app =>
        {
            List<FaceInfo> faces = [.. ModelGeometry.Faces(ModelGeometry.Part(app, component)).Select(ModelGeometry.Face).Where(filter.Matches)];
            return faces.Count > detailLimit ? [.. faces.Select(f => new FaceInfo { Index = f.Index, Type = f.Type })] : faces;
        });
    }

    /// <summary>Рёбра под отбор; подробности — только если их не больше <paramref name="detailLimit"/>.</summary>
    public Task<IReadOnlyList<EdgeInfo>> ListEdgesAsync(EdgeFilter filter, int detailLimit, int? component = null)
    {
        filter.Validate();
        return _session.RunAsync<IReadOnlyList<EdgeInfo>>(app =>
        {
            IPart7 part = ModelGeometry.Part(app, component);
            IFace7[] faces = ModelGeometry.Faces(part);
            IEdge7[] edges = ModelGeometry.Edges(part);
            int[]? ofFace = filter.FaceIndex is { } f ? [.. ModelGeometry.At(faces, f, "Грани").Edges.Select(e => Array.IndexOf(edges, e))] : null;
            List<EdgeInfo> found = [.. edges.Select((e, i) => ModelGeometry.Edge(e, i, faces)).Where(e => filter.Matches(e, ofFace))];
            return found.Count > detailLimit ? [.. found.Select(e => new EdgeInfo { Index = e.Index, Type = e.Type })] : found;
        });
    }

    /// <summary>Сводка активной модели.</summary>
    public Task<PartInfo> GetPartInfoAsync() => _session.RunAsync(app => new PartInfo(ActiveModel.Part(app).MassInertiaParam.Volume));

    /// <summary>Компоненты активной сборки; у детали — пусто.</summary>
    public Task<IReadOnlyList<ComponentInfo>> ListComponentsAsync() => _session.RunAsync<IReadOnlyList<ComponentInfo>>(app =>
        [.. ModelGeometry.Components(app).Select((c, i) => new ComponentInfo(i, c.Name))]);

    /// <summary>Габарит активной модели.</summary>
    public Task<BoundingBox> GetBoundingBoxAsync() => _session.RunAsync(app => ModelGeometry.Box(ActiveModel.Part(app).ResultBodies));
}
