// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>
/// Эскиз детали (NewFeature(o3d_sketch)). Основание — BaseObjects[0]: базовая плоскость (ksObj3dTypeEnum),
/// вспомогательная плоскость (IFeature7), номер плоской грани (int) или точка на ней в мире (double[3]).
/// </summary>
public partial interface ISketch : IFeature7
{
    /// <summary>Система координат эскиза в мировых, мм: начало, орт X, орт Y, нормаль — 12 чисел.</summary>
    double[] Placement { get; }

    /// <summary>Открыт на редактирование.</summary>
    bool IsEditing { get; }

    /// <summary>Открыть на редактирование: содержимое эскиза в его координатах.</summary>
    IDrawingContainer BeginEdit();

    /// <summary>Закончить редактирование: модель перестраивается.</summary>
    void EndEdit();
}
