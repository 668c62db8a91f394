// Stand-in КОМПАС (не КОМПАС): выделение в окне документа.
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Выделение: человека у окна здесь нет, поэтому оно пусто, пока его не задаст вызывающий.</summary>
public sealed class SelectionManager : ISelectionManager
{
    public List<object> Selected { get; } = [];

    public object[] SelectedObjects => [.. Selected];
}
