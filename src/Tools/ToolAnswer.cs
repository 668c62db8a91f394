using System.Text.Json;
using System.Text.Json.Nodes;
using ModelContextProtocol.Protocol;

namespace Kompas.Mcp.Host.Tools;

/// <summary>
/// Ответ инструмента с машиночитаемой частью.
/// </summary>
public static class ToolAnswer
{
    /// <summary>
    /// Результат вызова: короткий вывод для человека и машиночитаемая часть.
    /// </summary>
    public static CallToolResult Structured(string text, JsonNode structured) => new()
    {
        Content = [new TextContentBlock { Text = text }],
        StructuredContent = structured is null ? null : JsonSerializer.Deserialize<JsonElement>(structured),
    };
}
