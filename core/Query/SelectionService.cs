using Kompas.Mcp.Core.Documents;
using KompasAPI7;

namespace Kompas.Mcp.Core.Query;

/// <summary>Выделенное человеком в окне активного документа.</summary>
public sealed class SelectionService(KompasSession session)
{
    private readonly KompasSession _session = session;

    /// <summary>Текущее выделение: каждый объект словами, грани и рёбра — с индексами list_faces/list_edges.</summary>
    public Task<SelectionSnapshot> ReadAsync() => _session.RunAsync(app =>
    {
        IKompasDocument3D doc = ActiveModel.Document(app);
        IPart7 part = doc.TopPart;
        IFace7[] faces = ModelGeometry.Faces(part);
        IEdge7[] edges = ModelGeometry.Edges(part);
        IBody7[] bodies = part.ResultBodies;
        return new SelectionSnapshot([.. doc.SelectionManager.SelectedObjects.Select(o => o switch
        {
            IFace7 f => InspectionText.FaceSummary(ModelGeometry.Face(f, Array.IndexOf(faces, f))),
            IEdge7 e => InspectionText.EdgeSummary(ModelGeometry.Edge(e, Array.IndexOf(edges, e), faces)),
            IVertex7 v => "Вершина " + InspectionText.Point(ModelGeometry.P(v.Point)),
            IBody7 b => $"Тело [{Array.IndexOf(bodies, b)}] {b.Name}",
            IFeature7 f => $"Узел дерева «{f.Name}»",
            _ => "Объект " + o.GetType().Name,
        })]);
    });
}
