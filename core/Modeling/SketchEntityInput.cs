namespace Kompas.Mcp.Core.Modeling;

/// <summary>
/// Примитив эскиза из аргумента инструмента. Числа — число или выражение от переменных;
/// какие поля нужны какому type — help(topic="sketch-entities").
/// </summary>
public sealed class SketchEntityInput
{
    /// <summary>line | polyline | rectangle | circle | arc | point | axis | fillet | text.</summary>
    public string? Type { get; set; }
    /// <summary>Точки [[x, y], …], мм.</summary>
    public object[][]? Points { get; set; }
    public object? Radius { get; set; }
    public object? StartAngle { get; set; }
    public object? EndAngle { get; set; }
    public bool? Closed { get; set; }
    public string? Text { get; set; }
    public object? Height { get; set; }
    public string? FontName { get; set; }
    public double? WidthFactor { get; set; }
    public bool? Bold { get; set; }
    public bool? Italic { get; set; }
    public object? Angle { get; set; }
}
