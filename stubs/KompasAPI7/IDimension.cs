// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Управляющий размер эскиза.</summary>
public partial interface IDimension : IDrawingObject
{
    /// <summary>Значение, которое размер держит, мм или градусы.</summary>
    double Value { get; }
}
