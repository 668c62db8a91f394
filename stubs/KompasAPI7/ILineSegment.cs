// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface ILineSegment : IDrawingObject
{
    double X1 { get; }
    double Y1 { get; }
    double X2 { get; }
    double Y2 { get; }
    int Style { get; }
}
