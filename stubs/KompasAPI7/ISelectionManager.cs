// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Выделение в окне документа.</summary>
public partial interface ISelectionManager
{
    /// <summary>Выделенные объекты: грани, рёбра, вершины, тела, узлы дерева.</summary>
    object[] SelectedObjects { get; }
}
