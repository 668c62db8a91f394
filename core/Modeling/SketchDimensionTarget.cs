using System.Text.Json.Serialization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Второй конец размера: примитив этого вызова (и его точка) либо ref — origin | xAxis | yAxis.</summary>
public sealed class SketchDimensionTarget
{
    public int? Entity { get; set; }
    public int? Point { get; set; }
    public string? Ref { get; set; }

    /// <summary>Привязка к модели, а не к примитиву.</summary>
    [JsonIgnore]
    public bool IsRef => !string.IsNullOrWhiteSpace(Ref);
}
