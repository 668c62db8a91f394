// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IPoint : IDrawingObject
{
    double X { get; }
    double Y { get; }
}
