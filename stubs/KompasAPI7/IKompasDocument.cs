// Stand-in interop КОМПАС (KompasAPI7).
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IKompasDocument
{
    DocumentTypeEnum DocumentType { get; }
    string Name { get; }
    string PathName { get; }
    bool Changed { get; }
    bool ReadOnly { get; }
    bool Close(DocumentCloseOptions options);
    bool Save();
    bool SaveAs(string path);
}
