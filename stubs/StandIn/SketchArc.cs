// Stand-in КОМПАС: дуга эскиза, против часовой.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class SketchArc : SketchObject, IArc
{
    public double Xc { get; set; }
    public double Yc { get; set; }
    public double Radius { get; set; }
    public double Angle1 { get; set; }
    public double Angle2 { get; set; }

    internal double Sweep => ((Angle2 - Angle1) % 360 + 360) % 360 is var d && d < 1e-9 ? 360 : d;

    internal override IEnumerable<Vec3> Outline() => Arc(Xc, Yc, Radius, Angle1, Sweep);

    internal override SketchObject Moved(FragmentPlacement at) => at.Map(Xc, Yc) is var c ? new SketchArc
    {
        Xc = c.X, Yc = c.Y, Radius = Radius * at.Scale,
        Angle1 = at.Mirror ? at.Angle - Angle2 : at.Angle + Angle1, Angle2 = at.Mirror ? at.Angle - Angle1 : at.Angle + Angle2,
    } : this;
}
