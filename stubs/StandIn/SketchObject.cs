// Stand-in КОМПАС: объект эскиза или фрагмента.
using Kompas6Constants;
using KompasAPI7;
using static Kompas6Constants.DrawingObjectTypeEnum;

namespace Kompas.StandIn;

public abstract partial class SketchObject : IDrawingObject
{
    internal SketchCanvas? Owner { get; set; }

    public virtual DrawingObjectTypeEnum DrawingObjectType => this switch
    {
        SketchLine => ksDrLineSeg,
        SketchCircle => ksDrCircle,
        SketchArc => ksDrArc,
        SketchPoint => ksDrPoint,
        SketchText => ksDrText,
        SketchDimension => ksDrDimension,
        _ => ksDrInsertFragment,
    };

    public bool GetGabarit(out double x1, out double y1, out double x2, out double y2)
    {
        var p = Outline().DefaultIfEmpty().ToList();
        (x1, y1, x2, y2) = (p.Min(v => v.X), p.Min(v => v.Y), p.Max(v => v.X), p.Max(v => v.Y));
        return Outline().Any();
    }

    public void Delete() => Owner?.Remove(this);

    internal abstract IEnumerable<Vec3> Outline();

    internal abstract SketchObject? Moved(FragmentPlacement at);

    internal static IEnumerable<Vec3> Arc(double xc, double yc, double r, double a1, double sweep) => Enumerable.Range(0, 73)
        .Select(i => (a1 + sweep * i / 72) * Math.PI / 180).Select(a => new Vec3(xc + r * Math.Cos(a), yc + r * Math.Sin(a), 0));
}
