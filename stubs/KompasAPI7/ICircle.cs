// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Окружность.</summary>
public partial interface ICircle : IDrawingObject
{
    double Xc { get; }
    double Yc { get; }
    double Radius { get; }
}
