// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

public partial interface IDrawingText
{
    double X { get; }
    double Y { get; }
}
