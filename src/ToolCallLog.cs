using System.Text.Json;
using System.Text.Json.Nodes;
using Kompas.Mcp.Core.Diagnostics;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host;

/// <summary>Запись журнала операций о вызове инструмента.</summary>
public static class ToolCallLog
{
    /// <summary>Сколько знаков ответа попадает в журнал.</summary>
    private const int ResultChars = 200;

    /// <summary>Запись о вызове: аргументы, длительность, исход и начало ответа.</summary>
    /// <param name="error">Текст ошибки; <c>null</c> — исход по <paramref name="result"/>.</param>
    public static OperationLogEntry Describe(RequestContext<CallToolRequestParams> context, TimeSpan duration,
        CallToolResult? result, string? error)
    {
        var text = result is null ? null : string.Concat(result.Content.OfType<TextContentBlock>().Select(b => b.Text));
        return new()
        {
            Timestamp = DateTimeOffset.UtcNow,
            Tool = context.Params?.Name ?? "?",
            Session = string.IsNullOrEmpty(context.Server.SessionId) ? OperationLogSession.Id : context.Server.SessionId,
            Protocol = ClientProtocol.Version(context.Params?.Meta),
            Negotiated = context.Server.NegotiatedProtocolVersion,
            Elicitation = ElicitationLevel(context.Server.ClientCapabilities),
            Arguments = context.Params?.Arguments is { } arguments ? JsonSerializer.SerializeToNode(arguments) as JsonObject : null,
            Duration = duration,
            // Ответ-ошибка (отказ в подтверждении, свой IsError инструмента) — тоже неуспех.
            Ok = error is null && result?.IsError != true,
            Error = error,
            Result = text is { Length: > ResultChars } ? text[..ResultChars] + "…" : text,
        };
    }

    /// <summary>
    /// Что клиент объявил об elicitation: <c>null</c> — ничего, иначе form | url | form+url. Пустое объявление —
    /// form, как велит протокол.
    /// </summary>
    public static string? ElicitationLevel(ClientCapabilities? capabilities) => capabilities?.Elicitation switch
    {
        null => null,
        { Url: null } => "form",
        { Form: null } => "url",
        _ => "form+url",
    };
}
