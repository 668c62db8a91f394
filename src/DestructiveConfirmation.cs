using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host;

/// <summary>
/// Подтверждение разрушающих вызовов (инструменты с <c>Destructive = true</c>) у пользователя через
/// elicitation клиента. Режим — переменная <see cref="EnvVar"/>: ask (по умолчанию) | allow.
/// </summary>
public static class DestructiveConfirmation
{
    /// <summary>Переменная окружения режима подтверждения.</summary>
    public const string EnvVar = "KOMPAS_MCP_CONFIRM";

    // Ключ запроса в InputRequiredResult; под ним же клиент возвращает ответ при повторе вызова.
    private const string InputKey = "confirm";

    /// <summary>Режим из <see cref="EnvVar"/>; не задана — ask.</summary>
    /// <exception cref="ArgumentException">Значение не ask | allow.</exception>
    public static ConfirmMode ReadFromEnvironment()
    {
        var value = Environment.GetEnvironmentVariable(EnvVar);
        return value?.Trim().ToLowerInvariant() switch
        {
            null or "" or "ask" => ConfirmMode.Ask,
            "allow" => ConfirmMode.Allow,
            _ => throw new ArgumentException($"{EnvVar}=«{value}»: ожидается ask | allow."),
        };
    }

    /// <summary>
    /// Фильтр tools/call. В режиме ask разрушающий вызов сначала подтверждается: фильтр бросает
    /// <see cref="InputRequiredException"/> с запросом elicitation, ответ читает при повторе вызова.
    /// </summary>
    /// <param name="mode">Режим; allow пропускает всё.</param>
    /// <param name="withoutElicitation">Решение для клиента, который не умеет отвечать на elicitation (формой);
    /// <c>null</c> — <see cref="ConfirmDecision.Pass"/>: пометку destructiveHint в tools/list такой клиент
    /// показывает пользователю сам.</param>
    public static McpRequestFilter<CallToolRequestParams, CallToolResult> CreateFilter(
        ConfirmMode mode, ConfirmDecision? withoutElicitation) => next => async (context, ct) =>
    {
        if (mode == ConfirmMode.Allow
            || (context.MatchedPrimitive as McpServerTool)?.ProtocolTool.Annotations?.DestructiveHint != true)
            return await next(context, ct);

        var name = context.Params?.Name;
        if (context.Params?.InputResponses?.TryGetValue(InputKey, out var response) == true)
            return response.Deserialize(InputResponse.ElicitResultJsonTypeInfo)?.IsAccepted == true
                ? await next(context, ct)
                : Refusal($"Вызов {name} не выполнен: пользователь не подтвердил.");

        // Без формы elicitation спросить нельзя: исключение ушло бы клиенту внутренней ошибкой.
        if (ToolCallLog.ElicitationLevel(context.Server.ClientCapabilities) is not ("form" or "form+url"))
            return (withoutElicitation ?? ConfirmDecision.Pass) == ConfirmDecision.Pass
                ? await next(context, ct)
                : Refusal($"Вызов {name} не выполнен: он необратим и требует подтверждения, а клиент не умеет "
                    + $"спрашивать пользователя. Спросите его сами; разрешить такие вызовы — {EnvVar}=allow.");

        throw new InputRequiredException(new Dictionary<string, InputRequest>
        {
            [InputKey] = InputRequest.ForElicitation(new ElicitRequestParams
            {
                Message = $"Подтвердите необратимое действие: {name}({Arguments(context.Params)}).",
                RequestedSchema = new(),
            }),
        }, null);
    };

    // Длинные аргументы (списки примитивов sketch_update, текст требований) пользователю не читать — обрезаются.
    private static string Arguments(CallToolRequestParams? request)
    {
        var text = string.Join(", ", request?.Arguments?.Select(a => $"{a.Key}={a.Value.GetRawText()}") ?? []);
        return text.Length > 300 ? text[..300] + "…" : text;
    }

    private static CallToolResult Refusal(string text) =>
        new() { Content = [new TextContentBlock { Text = text }], IsError = true };
}
