// Stand-in КОМПАС: объект двумерного содержимого (эскиза, фрагмента) в памяти, не сам КОМПАС.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Окружность.</summary>
public sealed partial class SketchCircle : SketchObject, ICircle
{
    public double Xc { get; set; }
    public double Yc { get; set; }
    public double Radius { get; set; }

    public override DrawingObjectTypeEnum DrawingObjectType => DrawingObjectTypeEnum.ksDrCircle;

    internal override IEnumerable<Vec3> Outline() => ArcPoints(Xc, Yc, Radius, 0, 360);

    internal override SketchObject Moved(FragmentPlacement at)
    {
        var c = at.Map(Xc, Yc);
        return new SketchCircle { Xc = c.X, Yc = c.Y, Radius = Radius * at.Scale };
    }
}
