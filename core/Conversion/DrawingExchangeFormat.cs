namespace Kompas.Mcp.Core.Conversion;

/// <summary>Формат плоского чертежа AutoCAD.</summary>
public enum DrawingExchangeFormat
{
    Dxf,
    Dwg,
}
