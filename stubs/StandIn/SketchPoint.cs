// Stand-in КОМПАС: точка эскиза.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class SketchPoint : SketchObject, IPoint
{
    public double X { get; set; }
    public double Y { get; set; }

    internal override IEnumerable<Vec3> Outline() => [new(X, Y, 0)];

    internal override SketchObject Moved(FragmentPlacement at) => at.Map(X, Y) is var p ? new SketchPoint { X = p.X, Y = p.Y } : this;
}
