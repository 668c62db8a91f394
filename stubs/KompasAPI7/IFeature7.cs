// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Узел дерева построения.</summary>
public partial interface IFeature7
{
    string Name { get; set; }

    /// <summary>Исключён из расчёта.</summary>
    bool Excluded { get; set; }

    /// <summary>Параметры операции.</summary>
    IVariable7[] Variables { get; }
}
