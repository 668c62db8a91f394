// Stand-in КОМПАС: документ детали или сборки в памяти, не сам КОМПАС.
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Документ детали или сборки.</summary>
public sealed partial class Document3D : Document, IKompasDocument3D
{
    public Model3D TopPart { get; set; } = new();

    IPart7 IKompasDocument3D.TopPart => TopPart;

    protected override void Loaded() => TopPart.Rebuild();
}
