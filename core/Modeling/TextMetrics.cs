namespace Kompas.Mcp.Core.Modeling;

/// <summary>Замер надписи от начала базовой линии, мм: габарит глифов и ширина ячейки.</summary>
public sealed record TextMetrics(double MinX, double MinY, double MaxX, double MaxY, double CellWidth)
{
    public string Describe(string text) => $"Надпись «{text}»: габарит глифов {SketchDrawing.Box(MinX, MinY, MaxX, MaxY)}; ширина ячейки строки {SketchDrawing.F($"{CellWidth}")} мм";
}
