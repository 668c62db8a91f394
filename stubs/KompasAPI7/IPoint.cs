// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Точка.</summary>
public partial interface IPoint : IDrawingObject
{
    double X { get; }
    double Y { get; }
}
