// Stand-in interop КОМПАС (KompasAPI7).
namespace KompasAPI7;

public partial interface IBody7
{
    double Volume { get; }
    void GetGabarit(out double x1, out double y1, out double z1, out double x2, out double y2, out double z2);
}
