// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Операция: опоры, способ построения, создание в дереве и удаление.</summary>
public partial interface IFeature7
{
    /// <summary>
    /// Опоры по порядку: эскизы и операции (IFeature7), базовые плоскости и оси (IPart7.DefaultObject), номера граней и
    /// рёбер деталей (int), точки в мире (double[3]), направление в плоскости эскиза (double[2]).
    /// </summary>
    object[] BaseObjects { get; set; }

    /// <summary>Направление: прямое, обратное, симметрично (у ребра жёсткости), левое у резьбы — обратное.</summary>
    ksDirectionTypeEnum Direction { get; set; }

    ksEndTypeEnum EndType { get; set; }

    /// <summary>Результат для тела (примитив): объединение, вычитание, пересечение, новое тело.</summary>
    ksBooleanTypeEnum BooleanType { get; set; }

    /// <summary>Замкнуть сечения в кольцо (по сечениям).</summary>
    bool Closed { get; set; }

    /// <summary>Копировать геометрию, а не операции (массивы).</summary>
    bool Geometric { get; set; }

    /// <summary>Добавить в конец дерева и построить; false — не построилась, причина в <see cref="Error"/>.</summary>
    bool Create();

    /// <summary>Удалить из дерева вместе с узлами, что на неё опираются.</summary>
    bool Delete();

    /// <summary>Ошибка построения; "" — построена.</summary>
    string Error { get; }
}
