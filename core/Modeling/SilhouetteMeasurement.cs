/*
 * Holds a silhouette measurement and renders it as Russian text.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Замер силуэта, мм: штрих, узкое место, области, таблица «офсет → куски».</summary>
public sealed record SilhouetteMeasurement(
    double Resolution, double StrokeWidth, double NarrowestWidth, double NarrowestX, double NarrowestY, int Regions,
    IReadOnlyList<(double Offset, int Pieces)> Table)
{
    /// <summary>
    /// Renders one summary line, then one line per table row as offset → pieces. Numbers use
    /// invariant culture with three decimals, or four for the step.
    /// </summary>
    public string Describe() => FormattableString.Invariant(
        $"Силуэт: областей {Regions}, ширина штриха {StrokeWidth:0.###} мм, самое узкое место {NarrowestWidth:0.###} мм в ({NarrowestX:0.###}, {NarrowestY:0.###}); шаг растра {Resolution:0.####} мм.\nофсет c, мм → кусков лица")
        + string.Concat(Table.Select(t => FormattableString.Invariant($"\n  {t.Offset:0.###} → {t.Pieces}")));
}
