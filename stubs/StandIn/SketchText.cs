// Stand-in КОМПАС: объект двумерного содержимого (эскиза, фрагмента) в памяти, не сам КОМПАС.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>
/// Надпись от левого края базовой линии. Метрики простые: ячейка знака 0,7 высоты × коэффициент ширины
/// (полужирный шире на 8 %), глифы отступают от краёв ячейки на 0,07 высоты, курсив выносит верх на 0,21 высоты.
/// </summary>
public sealed partial class SketchText : SketchObject, IDrawingText
{
    public double X { get; set; }
    public double Y { get; set; }
    public string Str { get; set; } = "";
    public double Height { get; set; }
    public string? FontName { get; set; }
    public double WidthFactor { get; set; } = 1;
    public bool Bold { get; set; }
    public bool Italic { get; set; }
    public double Angle { get; set; }

    public double TextLength => Str.Length * 0.7 * Height * WidthFactor * (Bold ? 1.08 : 1);

    public override DrawingObjectTypeEnum DrawingObjectType => DrawingObjectTypeEnum.ksDrText;

    internal override IEnumerable<Vec3> Outline()
    {
        double side = 0.07 * Height * WidthFactor, right = TextLength - side + (Italic ? 0.21 * Height : 0);
        double cos = Math.Cos(Angle * Math.PI / 180), sin = Math.Sin(Angle * Math.PI / 180);
        return Str.Trim().Length == 0 ? [] : new[] { (side, 0.0), (right, 0.0), (right, Height), (side, Height) }
            .Select(p => new Vec3(X + p.Item1 * cos - p.Item2 * sin, Y + p.Item1 * sin + p.Item2 * cos, 0));
    }

    internal override SketchObject Moved(FragmentPlacement at)
    {
        var p = at.Map(X, Y);
        return new SketchText
        {
            X = p.X, Y = p.Y, Str = Str, Height = Height * at.Scale, FontName = FontName, WidthFactor = WidthFactor,
            Bold = Bold, Italic = Italic, Angle = Angle + at.Angle,
        };
    }
}
