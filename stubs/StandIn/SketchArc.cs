// Stand-in КОМПАС: объект двумерного содержимого (эскиза, фрагмента) в памяти, не сам КОМПАС.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Дуга против часовой стрелки от Angle1 до Angle2, градусы.</summary>
public sealed partial class SketchArc : SketchObject, IArc
{
    public double Xc { get; set; }
    public double Yc { get; set; }
    public double Radius { get; set; }
    public double Angle1 { get; set; }
    public double Angle2 { get; set; }

    /// <summary>Угол раствора против часовой, (0; 360].</summary>
    internal double Sweep => ((Angle2 - Angle1) % 360 + 360) % 360 is var d && d < 1e-9 ? 360 : d;

    public override DrawingObjectTypeEnum DrawingObjectType => DrawingObjectTypeEnum.ksDrArc;

    internal override IEnumerable<Vec3> Outline() => ArcPoints(Xc, Yc, Radius, Angle1, Sweep);

    internal override SketchObject Moved(FragmentPlacement at)
    {
        var c = at.Map(Xc, Yc);
        // Зеркало меняет обход: прежний конец становится началом.
        (double a1, double a2) = at.Mirror ? (at.Angle - Angle2, at.Angle - Angle1) : (at.Angle + Angle1, at.Angle + Angle2);
        return new SketchArc { Xc = c.X, Yc = c.Y, Radius = Radius * at.Scale, Angle1 = a1, Angle2 = a2 };
    }
}
