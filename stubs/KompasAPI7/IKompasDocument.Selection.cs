// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IKompasDocument
{
    ISelectionManager SelectionManager { get; }
}

public partial interface ISelectionManager
{
    object[] SelectedObjects { get; }
}
