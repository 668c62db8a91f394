using System.Text.Json.Serialization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Второй конец размера: примитив (и точка) или ref origin | xAxis | yAxis.</summary>
public sealed class SketchDimensionTarget
{
    public int? Entity { get; set; }
    public int? Point { get; set; }
    public string? Ref { get; set; }

    [JsonIgnore]
    public bool IsRef => !string.IsNullOrWhiteSpace(Ref);
}
