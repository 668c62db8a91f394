// Stand-in КОМПАС: объект двумерного содержимого (эскиза, фрагмента) в памяти, не сам КОМПАС.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Точка.</summary>
public sealed partial class SketchPoint : SketchObject, IPoint
{
    public double X { get; set; }
    public double Y { get; set; }

    public override DrawingObjectTypeEnum DrawingObjectType => DrawingObjectTypeEnum.ksDrPoint;

    internal override IEnumerable<Vec3> Outline() => [new(X, Y, 0)];

    internal override SketchObject Moved(FragmentPlacement at)
    {
        var p = at.Map(X, Y);
        return new SketchPoint { X = p.X, Y = p.Y };
    }
}
