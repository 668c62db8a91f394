using System.Text.Json.Serialization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Управляющий размер из аргумента — help(topic="sketch-dimensions").</summary>
public sealed class SketchDimensionInput
{
    public string? Kind { get; set; }
    public int? Entity { get; set; }
    public int? Point { get; set; }
    public Target? To { get; set; }
    public object? Value { get; set; }

    /// <summary>Второй конец: примитив (и точка) или ref origin | xAxis | yAxis.</summary>
    public sealed class Target
    {
        public int? Entity { get; set; }
        public int? Point { get; set; }
        public string? Ref { get; set; }

        [JsonIgnore]
        public bool IsRef => !string.IsNullOrWhiteSpace(Ref);
    }
}
