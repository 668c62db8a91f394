// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IArc : IDrawingObject
{
    double Xc { get; }
    double Yc { get; }
    double Radius { get; }
    double Angle1 { get; }
    double Angle2 { get; }
}
