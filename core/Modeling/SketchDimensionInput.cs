namespace Kompas.Mcp.Core.Modeling;

/// <summary>Управляющий размер из аргумента — help(topic="sketch-dimensions").</summary>
public sealed class SketchDimensionInput
{
    public string? Kind { get; set; }
    public int? Entity { get; set; }
    public int? Point { get; set; }
    public SketchDimensionTarget? To { get; set; }
    public object? Value { get; set; }
}
