// Заменитель interop-сборки КОМПАС (Kompas6Constants): только то, что вызывает Core.
namespace Kompas6Constants;

/// <summary>Тип документа КОМПАС.</summary>
public enum DocumentTypeEnum
{
    ksDocumentUnknown = 0,
    ksDocumentDrawing = 1,
    ksDocumentFragment = 2,
    ksDocumentSpecification = 3,
    ksDocumentPart = 4,
    ksDocumentAssembly = 5,
    ksDocumentTextual = 6,
}
