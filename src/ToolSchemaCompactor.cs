using System.Text.Json;
using System.Text.Json.Nodes;
using ModelContextProtocol.Protocol;

namespace Kompas.Mcp.Host;

/// <summary>
/// Ужимает входные схемы инструментов, не меняя того, что они принимают: убирает лишь ключи, которые ничего
/// не меняют и ничего не сообщают.
/// </summary>
public static class ToolSchemaCompactor
{
    /// <summary>Ужимает схемы на месте.</summary>
    public static void Apply(IList<Tool> tools)
    {
        foreach (var tool in tools)
        {
            var schema = JsonNode.Parse(tool.InputSchema.GetRawText())!;
            Compact(schema);
            tool.InputSchema = JsonSerializer.SerializeToElement(schema);
        }
    }

    // Обходит только то, что пишет генератор схем: properties и items.
    private static void Compact(JsonNode? node)
    {
        if (node is not JsonObject schema) return;
        // «default: null» у необязательного параметра проверку не меняет: необязательность видна из required.
        if (schema.TryGetPropertyValue("default", out var value) && value is null) schema.Remove("default");
        // «items: {}» пускает любой элемент — как и отсутствие items.
        if (schema["items"] is JsonObject { Count: 0 }) schema.Remove("items");
        else Compact(schema["items"]);
        foreach (var (_, property) in schema["properties"] as JsonObject ?? []) Compact(property);
    }
}
