// Stand-in КОМПАС: надпись от левого края базовой линии.
// Ячейка знака 0,7 высоты × ширина (полужирный +8 %), глифы отступают на 0,07 высоты, курсив выносит верх на 0,21 высоты.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class SketchText : SketchObject, IDrawingText
{
    public double X { get; set; }
    public double Y { get; set; }
    public string Str { get; set; } = "";
    public double Height { get; set; }
    public double WidthFactor { get; set; } = 1;
    public bool Bold { get; set; }
    public bool Italic { get; set; }
    public double Angle { get; set; }

    /// <summary>
    /// The length depends only on the character count, so narrow and wide letters count the same,
    /// unlike КОМПАС, which measures the glyphs of the font.
    /// </summary>
    public double TextLength => Str.Length * 0.7 * Height * WidthFactor * (Bold ? 1.08 : 1);

    internal override IEnumerable<Vec3> Outline()
    {
        double s = 0.07 * Height * WidthFactor, e = TextLength - s + (Italic ? 0.21 * Height : 0), a = Angle * Math.PI / 180;
        return Str.Trim().Length == 0 ? [] : new[] { (s, 0.0), (e, 0.0), (e, Height), (s, Height) }
            .Select(p => new Vec3(X + p.Item1 * Math.Cos(a) - p.Item2 * Math.Sin(a), Y + p.Item1 * Math.Sin(a) + p.Item2 * Math.Cos(a), 0));
    }

    internal override SketchObject Moved(FragmentPlacement at) => at.Map(X, Y) is var p ? new SketchText
    {
        X = p.X, Y = p.Y, Str = Str, Height = Height * at.Scale, WidthFactor = WidthFactor,
        Bold = Bold, Italic = Italic, Angle = Angle + at.Angle,
    } : this;
}
