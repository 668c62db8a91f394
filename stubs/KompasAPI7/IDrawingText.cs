// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IDrawingText : IDrawingObject
{
    string Str { get; }
    double TextLength { get; }
}
