// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Вершина тела.</summary>
public partial interface IVertex7
{
    /// <summary>{x, y, z}, мм.</summary>
    double[] Point { get; }
}
