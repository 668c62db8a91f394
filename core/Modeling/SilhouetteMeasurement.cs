using System.Globalization;
using System.Text;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>
/// Замер плоского силуэта, мм: ширина штриха, самое узкое место, число областей
/// и таблица «внутренний офсет → число кусков лица».
/// </summary>
public sealed record SilhouetteMeasurement(
    double Resolution,
    double StrokeWidth,
    double NarrowestWidth,
    double NarrowestX,
    double NarrowestY,
    int Regions,
    IReadOnlyList<(double Offset, int Pieces)> Table)
{
    public string Describe()
    {
        var text = new StringBuilder();
        text.Append(CultureInfo.InvariantCulture,
            $"Силуэт: областей {Regions}, ширина штриха {StrokeWidth:0.###} мм, самое узкое место {NarrowestWidth:0.###} мм в ({NarrowestX:0.###}, {NarrowestY:0.###}); шаг растра {Resolution:0.####} мм.");
        text.Append("\nофсет c, мм → кусков лица");
        foreach ((double offset, int pieces) in Table)
            text.Append(CultureInfo.InvariantCulture, $"\n  {offset:0.###} → {pieces}");
        return text.ToString();
    }
}
