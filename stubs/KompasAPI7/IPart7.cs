// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Деталь или сборка: свойства, переменные, дерево построения.</summary>
public partial interface IPart7
{
    string Name { get; set; }

    string Marking { get; set; }

    string Material { get; }

    /// <summary>Плотность, г/см³.</summary>
    double Density { get; }

    void SetMaterial(string material, double density);

    /// <summary>Переменные модели, без параметров операций.</summary>
    IVariable7[] Variables { get; }

    IVariable7 AddVariable(string name, double value, string note);

    /// <summary>Узлы дерева построения по порядку.</summary>
    IFeature7[] Features { get; }

    /// <summary>Пересчитать и перестроить; false — не удалось.</summary>
    bool RebuildModel();
}
