// Stand-in КОМПАС: содержимое чертежа или фрагмента в памяти, не сам КОМПАС.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Document2D : IKompasDocument2D
{
    /// <summary>Объекты фрагмента; у чертежа — то, что положено в него поверх видов.</summary>
    public List<SketchObject> Objects { get; set; } = [];

    public IDrawingContainer ActiveContainer => new SketchCanvas(Objects, null);
}
