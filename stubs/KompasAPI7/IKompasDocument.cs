// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Документ КОМПАС.</summary>
public partial interface IKompasDocument
{
    DocumentTypeEnum DocumentType { get; }

    /// <summary>Имя файла; "" у несохранённого.</summary>
    string Name { get; }

    /// <summary>Полный путь; "" у несохранённого.</summary>
    string PathName { get; }

    bool Changed { get; }

    bool ReadOnly { get; }

    bool Close(DocumentCloseOptions options);

    bool Save();

    bool SaveAs(string path);
}
