/*
 * Lists faces and edges of the active model or a component for addressing by index. Also returns
 * summaries: volume, component names and the overall bounding box. Each list builds details for
 * every element before filtering, so indices stay those of the whole part.
 */
using Kompas.Mcp.Core.Documents;
using Kompas.Mcp.Core.Modeling;
using KompasAPI7;
using static Kompas.Mcp.Core.Query.ModelGeometry;

namespace Kompas.Mcp.Core.Query;

/// <summary>Грани и рёбра для адресации (сверх detailLimit подробности срезает ответ), сводка.</summary>
public sealed class QueryService(KompasSession session)
{
    public Task<IReadOnlyList<FaceInfo>> ListFacesAsync(FaceFilter filter, int detailLimit, int? component = null) =>
        session.RunAsync<IReadOnlyList<FaceInfo>>(app => [.. Faces(Part(app, component)).Select(Face).Where(filter.Matches)]);

    public Task<IReadOnlyList<EdgeInfo>> ListEdgesAsync(EdgeFilter filter, int detailLimit, int? component = null) => session.RunAsync<IReadOnlyList<EdgeInfo>>(app =>
    {
        IPart7 part = Part(app, component);
        IFace7[] faces = Faces(part);
        IEdge7[] edges = Edges(part);
        // With a face index, the filter also gets the global indices of that face's edges, found
        // by position in the full edge list.
        int[]? ofFace = filter.FaceIndex is { } f ? [.. At(faces, f, "Грани").Edges.Select(e => Array.IndexOf(edges, e))] : null;
        return [.. edges.Select((e, i) => Edge(e, i, faces)).Where(e => filter.Matches(e, ofFace))];
    });

    public Task<PartInfo> GetPartInfoAsync() => session.RunAsync(app => new PartInfo(ActiveModel.Part(app).MassInertiaParam.Volume));

    public Task<IReadOnlyList<string>> ListComponentsAsync() => session.RunAsync<IReadOnlyList<string>>(app => [.. Components(app).Select(c => c.Name)]);

    public Task<BoundingBox> GetBoundingBoxAsync() => session.RunAsync(app => Box(ActiveModel.Part(app).ResultBodies));
}
