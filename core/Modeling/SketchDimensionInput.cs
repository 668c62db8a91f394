namespace Kompas.Mcp.Core.Modeling;

/// <summary>Управляющий размер из аргумента инструмента — help(topic="sketch-dimensions").</summary>
public sealed class SketchDimensionInput
{
    /// <summary>length | horizontal | vertical | distance | radius | diameter | angle.</summary>
    public string? Kind { get; set; }
    /// <summary>Номер примитива этого вызова.</summary>
    public int? Entity { get; set; }
    /// <summary>Номер точки примитива.</summary>
    public int? Point { get; set; }
    public SketchDimensionTarget? To { get; set; }
    /// <summary>Число или выражение от переменных.</summary>
    public object? Value { get; set; }
}
