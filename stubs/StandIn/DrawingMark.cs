// Stand-in КОМПАС: обозначение на виде чертежа, не КОМПАС.
using Kompas6Constants;
using KompasAPI7;
using static Kompas6Constants.ksSymbol2DTypeEnum;

namespace Kompas.StandIn;

/// <summary>Обозначение по опорным точкам; размер меряет своё значение по ним или по окружности привязки.</summary>
public sealed partial class DrawingMark : SketchObject, ISymbol2D
{
    public ksSymbol2DTypeEnum SymbolType { get; set; }
    public double[] Points { get; set; } = [];
    public int Style { get; set; }
    public string Text { get; set; } = "";
    public string Prefix { get; set; } = "";
    public string Suffix { get; set; } = "";
    public string Tolerance { get; set; } = "";
    public bool AddSign { get; set; }
    public double Angle { get; set; }
    public SketchObject? Base { get; set; }

    IDrawingObject? ISymbol2D.BaseObject => Base;

    public double Value => SymbolType switch
    {
        ksLinearDimension => Style switch { 0 => Math.Abs(P(2).X - P(0).X), 1 => Math.Abs(P(2).Y - P(0).Y), _ => (P(2) - P(0)).Length() },
        ksAngularDimension => Math.Acos(Math.Clamp((P(2) - P(0)).Unit().Dot((P(4) - P(0)).Unit()), -1, 1)) * 180 / Math.PI is var a
            ? Style switch { 0 => a, 1 => 180 - a, _ => 360 - a } : 0,
        ksDiametralDimension or ksRadialDimension => (SymbolType == ksDiametralDimension ? 2 : 1)
            * (Base switch { SketchCircle c => c.Radius, SketchArc c => c.Radius, _ => (P(2) - P(0)).Length() }),
        _ => 0,
    };

    public override DrawingObjectTypeEnum DrawingObjectType => (DrawingObjectTypeEnum)SymbolType;

    internal override IEnumerable<Vec3> Outline() => Enumerable.Range(0, Points.Length / 2).Select(i => P(2 * i));

    internal override SketchObject Moved(FragmentPlacement at)
    {
        var m = (DrawingMark)MemberwiseClone();
        m.Points = [.. Outline().SelectMany(p => at.Map(p.X, p.Y) is var (x, y) ? new[] { x, y } : [])];
        return m;
    }

    private Vec3 P(int i) => new(Points[i], Points[i + 1], 0);
}
