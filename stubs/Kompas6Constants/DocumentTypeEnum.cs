// Stand-in interop КОМПАС (Kompas6Constants).
namespace Kompas6Constants;

public enum DocumentTypeEnum
{
    ksDocumentDrawing = 1, ksDocumentFragment, ksDocumentSpecification, ksDocumentPart, ksDocumentAssembly, ksDocumentTextual,
}
