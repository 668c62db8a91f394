// Stand-in КОМПАС: окружность эскиза.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class SketchCircle : SketchObject, ICircle
{
    public double Xc { get; set; }
    public double Yc { get; set; }
    public double Radius { get; set; }

    internal override IEnumerable<Vec3> Outline() => Arc(Xc, Yc, Radius, 0, 360);

    internal override SketchObject Moved(FragmentPlacement at) => at.Map(Xc, Yc) is var c
        ? new SketchCircle { Xc = c.X, Yc = c.Y, Radius = Radius * at.Scale } : this;
}
