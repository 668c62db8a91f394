// Stand-in interop КОМПАС (KompasAPI7).
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IDocuments
{
    int Count { get; }
    IKompasDocument this[int index] { get; }
    IKompasDocument Add(DocumentTypeEnum type, bool visible);
    IKompasDocument? Open(string path, bool visible, bool readOnly);
}
