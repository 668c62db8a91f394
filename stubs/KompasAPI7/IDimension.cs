// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IDimension : IDrawingObject
{
    double Value { get; }
}
