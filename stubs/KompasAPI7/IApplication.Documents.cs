// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IApplication
{
    IDocuments Documents { get; }
    IKompasDocument? ActiveDocument { get; set; }
}
