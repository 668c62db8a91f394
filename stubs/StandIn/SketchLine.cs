// Stand-in КОМПАС: объект двумерного содержимого (эскиза, фрагмента) в памяти, не сам КОМПАС.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Отрезок; Style 1 — основная, 3 — осевая.</summary>
public sealed partial class SketchLine : SketchObject, ILineSegment
{
    public double X1 { get; set; }
    public double Y1 { get; set; }
    public double X2 { get; set; }
    public double Y2 { get; set; }
    public int Style { get; set; } = 1;

    public override DrawingObjectTypeEnum DrawingObjectType => DrawingObjectTypeEnum.ksDrLineSeg;

    internal override IEnumerable<Vec3> Outline() => [new(X1, Y1, 0), new(X2, Y2, 0)];

    internal override SketchObject Moved(FragmentPlacement at)
    {
        var (a, b) = (at.Map(X1, Y1), at.Map(X2, Y2));
        return new SketchLine { X1 = a.X, Y1 = a.Y, X2 = b.X, Y2 = b.Y, Style = Style };
    }
}
