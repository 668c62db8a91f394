// Stand-in КОМПАС: выделение в окне документа; человека здесь нет, оно пусто, пока его не задаст вызывающий.
using KompasAPI7;

namespace Kompas.StandIn;

public abstract partial class Document : ISelectionManager
{
    public List<object> Selected { get; } = [];
    ISelectionManager IKompasDocument.SelectionManager => this;
    object[] ISelectionManager.SelectedObjects => [.. Selected];
}
