// Stand-in КОМПАС: тело детали.
namespace Kompas.StandIn;

public sealed partial class Body
{
    public void GetGabarit(out double x1, out double y1, out double z1, out double x2, out double y2, out double z2) =>
        (x1, y1, z1, x2, y2, z2) = Box() is var b ? (b.Min.X, b.Min.Y, b.Min.Z, b.Max.X, b.Max.Y, b.Max.Z) : default;
}
