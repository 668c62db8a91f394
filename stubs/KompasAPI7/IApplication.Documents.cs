// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

public partial interface IApplication
{
    /// <summary>Открытые документы.</summary>
    IDocuments Documents { get; }

    /// <summary>Активный документ; null — его нет.</summary>
    IKompasDocument? ActiveDocument { get; set; }
}
