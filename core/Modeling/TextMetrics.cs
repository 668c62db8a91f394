using System.Globalization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Замер надписи от начала базовой линии, мм: габарит глифов и ширина ячейки.</summary>
public sealed record TextMetrics(double MinX, double MinY, double MaxX, double MaxY, double CellWidth)
{
    public string Describe(string text) => string.Create(CultureInfo.InvariantCulture,
        $"Надпись «{text}»: габарит глифов {MaxX - MinX:0.###}×{MaxY - MinY:0.###} мм, X [{MinX:0.###}; {MaxX:0.###}], Y [{MinY:0.###}; {MaxY:0.###}]; ширина ячейки строки {CellWidth:0.###} мм");
}
