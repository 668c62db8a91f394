// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IKompasDocument3D : IKompasDocument
{
    IPart7 TopPart { get; }
}
