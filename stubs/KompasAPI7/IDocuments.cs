// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Коллекция открытых документов; новый встаёт первым.</summary>
public partial interface IDocuments
{
    int Count { get; }

    IKompasDocument this[int index] { get; }

    /// <summary>Новый документ; видимый становится активным.</summary>
    IKompasDocument Add(DocumentTypeEnum type, bool visible);

    /// <summary>Открыть файл; null — не открылся.</summary>
    IKompasDocument? Open(string path, bool visible, bool readOnly);
}
