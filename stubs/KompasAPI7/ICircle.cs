// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface ICircle : IDrawingObject
{
    double Xc { get; }
    double Yc { get; }
    double Radius { get; }
}
