/*
 * Raw entity as it arrives from an argument or a file. The numeric fields are object so they can
 * carry numbers or expression strings, which SketchEntityInputs or SketchEntityExpressions resolve
 * later.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Примитив эскиза из аргумента — help(topic="sketch-entities").</summary>
public sealed record SketchEntityInput
{
    public string? Type { get; set; }
    /// <summary>
    /// Each inner array is one point and must hold exactly two values to pass parsing.
    /// </summary>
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
