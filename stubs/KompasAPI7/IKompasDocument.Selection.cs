// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

public partial interface IKompasDocument
{
    ISelectionManager SelectionManager { get; }
}
