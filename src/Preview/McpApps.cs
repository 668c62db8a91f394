using System.Text.Json;
using System.Text.Json.Nodes;
using ModelContextProtocol.Protocol;

namespace Kompas.Mcp.Host.Preview;

/// <summary>
/// MCP Apps (SEP-1865): клиентское расширение <c>io.modelcontextprotocol/ui</c>. Клиент, его объявивший,
/// запрашивает у инструмента URI ресурса интерфейса; ресурс с этим URI сервер регистрирует сам
/// (<c>PreviewResources</c>). Здесь — только распознавание клиента и привязка URI к инструменту.
/// </summary>
public static class McpApps
{
    /// <summary>Ключ расширения MCP Apps в <c>extensions</c> объявления клиента.</summary>
    public const string ExtensionId = "io.modelcontextprotocol/ui";

    /// <summary>Тип содержимого ресурса интерфейса — iframe-страница. Константа протокола MCP Apps.</summary>
    public const string HtmlMimeType = "text/html;profile=mcp-app";

    /// <summary>
    /// Объявил ли клиент MCP Apps и готов ли встроить страницу интерфейса.
    /// </summary>
    /// <param name="capabilities">Объявление клиента или <c>null</c> до рукопожатия.</param>
    /// <returns><c>false</c> для клиента, не объявившего расширение или не принимающего <see cref="HtmlMimeType"/>;
    /// объявление без списка <c>mimeTypes</c> считается согласием.</returns>
    public static bool ClientSupportsUi(ClientCapabilities? capabilities)
    {
        // Null capabilities, before the handshake, or a missing or null entry all mean no UI
        // support.
        var extensions = capabilities?.Extensions;
        if (extensions == null || !extensions.TryGetValue(ExtensionId, out var raw) || raw == null) return false;

        JsonElement element;
        try
        {
            // The extension value may arrive as a JsonElement or as another object; anything else
            // is serialized first so that both take the same path.
            element = raw is JsonElement e ? e : JsonSerializer.SerializeToElement(raw);
        }
        catch (Exception e) when (e is JsonException or NotSupportedException)
        {
            // Объявление расширения не разбирается — считаем, что клиент его не поддерживает.
            return false;
        }
        // Only an object declaration counts; a string or array under the key is rejected.
        if (element.ValueKind != JsonValueKind.Object) return false;
        // A missing or non-array mimeTypes is taken as consent; only an explicit list can exclude
        // the HTML type.
        if (!element.TryGetProperty("mimeTypes", out var mime) || mime.ValueKind != JsonValueKind.Array) return true;

        foreach (var item in mime.EnumerateArray())
        {
            // Only string items are compared, case-insensitively; an empty list or one without the
            // HTML type returns false.
            if (item.ValueKind == JsonValueKind.String &&
                string.Equals(item.GetString(), HtmlMimeType, StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    /// <summary>
    /// Помечает инструменты превью метаданными MCP Apps: клиент скачает ресурс <paramref name="resourceUri"/>.
    /// </summary>
    /// <param name="tools">Уже отфильтрованные под клиента инструменты.</param>
    /// <param name="resourceUri">URI ресурса интерфейса.</param>
    /// <returns>Тот же список.</returns>
    public static IList<Tool> Apply(IList<Tool> tools, string resourceUri)
    {
        foreach (var tool in tools)
        {
            // Only the preview tool is marked; the list is changed in place and returned as is.
            if (tool.Name == PreviewTools.OpenName) Mark(tool, resourceUri);
        }
        return tools;
    }

    private static void Mark(Tool tool, string resourceUri)
    {
        // Metadata already set under "ui" is left alone, so calling this again is harmless.
        if (tool.Meta?["ui"] is JsonObject) return;

        // The existing metadata is deep-cloned so the replaced object keeps its other keys and the
        // original node is not re-parented.
        var meta = tool.Meta?.DeepClone().AsObject() ?? new JsonObject();
        meta["ui"] = new JsonObject { ["resourceUri"] = resourceUri };
        // Плоский ключ — рядом с вложенным.
        meta["ui/resourceUri"] = resourceUri;
        tool.Meta = meta;
    }
}
