using System.Text.Json.Nodes;

namespace Kompas.Mcp.Host;

/// <summary>Версия протокола, которую клиент назвал в самом запросе (ревизия 2026-07-28 и новее).</summary>
public static class ClientProtocol
{
    private const string MetaKey = "io.modelcontextprotocol/protocolVersion";

    /// <summary>Версия из <c>_meta</c> запроса; <c>null</c> — не названа (клиент старых ревизий).</summary>
    public static string? Version(JsonObject? meta) =>
        meta?[MetaKey] is JsonValue value && value.TryGetValue(out string? version) ? version : null;
}
