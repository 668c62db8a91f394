// Stand-in КОМПАС: содержимое чертежа или фрагмента.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Document2D : IKompasDocument2D
{
    public List<SketchObject> Objects { get; set; } = [];

    public IDrawingContainer ActiveContainer => new SketchCanvas(Objects, null);
}
