// Stand-in КОМПАС: отрезок эскиза; Style 1 — основная, 3 — осевая.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class SketchLine : SketchObject, ILineSegment
{
    public double X1 { get; set; }
    public double Y1 { get; set; }
    public double X2 { get; set; }
    public double Y2 { get; set; }
    public int Style { get; set; } = 1;

    internal override IEnumerable<Vec3> Outline() => [new(X1, Y1, 0), new(X2, Y2, 0)];

    internal override SketchObject Moved(FragmentPlacement at) => (at.Map(X1, Y1), at.Map(X2, Y2)) is var (a, b)
        ? new SketchLine { X1 = a.X, Y1 = a.Y, X2 = b.X, Y2 = b.Y, Style = Style } : this;
}
