// Stand-in КОМПАС: документ детали или сборки.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Document3D : Document, IKompasDocument3D
{
    public Model3D TopPart { get; set; } = new();

    IPart7 IKompasDocument3D.TopPart => TopPart;
}
