/*
 * Describes what the user has selected in the active 3D document, one Russian line per object.
 * Faces and edges reuse the detail summaries, with indices computed over the top part's result
 * bodies as in ModelGeometry.
 */
using Kompas.Mcp.Core.Documents;
using KompasAPI7;
using static Kompas.Mcp.Core.Query.InspectionText;
using static Kompas.Mcp.Core.Query.ModelGeometry;

namespace Kompas.Mcp.Core.Query;

/// <summary>Выделенное человеком в окне, словами; грани и рёбра — с индексами.</summary>
public sealed class SelectionService(KompasSession session)
{
    public Task<SelectionSnapshot> ReadAsync() => session.RunAsync(app =>
    {
        IKompasDocument3D doc = ActiveModel.Document(app);
        IPart7 part = doc.TopPart;
        IFace7[] faces = Faces(part);
        // An object not found in the top part's lists gets index −1. Unknown objects are named by
        // their .NET type.
        return new SelectionSnapshot([.. doc.SelectionManager.SelectedObjects.Select(o => o switch
        {
            IFace7 f => FaceSummary(Face(f, Array.IndexOf(faces, f))),
            IEdge7 e => EdgeSummary(Edge(e, Array.IndexOf(Edges(part), e), faces)),
            IVertex7 v => "Вершина " + Point(P(v.Point)),
            IBody7 b => $"Тело [{Array.IndexOf(part.ResultBodies, b)}] {b.Name}",
            IFeature7 f => $"Узел дерева «{f.Name}»",
            _ => "Объект " + o.GetType().Name,
        })]);
    });
}
