namespace Kompas.Mcp.Core;

/// <summary>Разбор и описание режима подключения; режим запуска сервера — настройка <see cref="Variable"/>.</summary>
public static class KompasInstanceSettings
{
    /// <summary>Настройка: режим подключения по умолчанию.</summary>
    public const string Variable = "KOMPAS_MCP_INSTANCE";

    /// <summary>Режим по слову shared | private | attach; пусто — null (режим запуска сервера).</summary>
    public static KompasInstanceMode? ParseOptional(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim().ToLowerInvariant() switch
        {
            "shared" => KompasInstanceMode.Shared,
            "private" => KompasInstanceMode.Private,
            "attach" => KompasInstanceMode.Attach,
            _ => throw new ArgumentException($"Неизвестный режим «{value}»: ожидается shared | private | attach.")
        };

    /// <summary>Режим запуска сервера: <see cref="Variable"/>, без неё — shared.</summary>
    public static KompasInstanceMode FromEnvironment() =>
        ParseOptional(Environment.GetEnvironmentVariable(Variable)) ?? KompasInstanceMode.Shared;

    /// <summary>Режим словами для ответа.</summary>
    public static string Describe(KompasInstanceMode mode) => mode switch
    {
        KompasInstanceMode.Private => "private (свой скрытый экземпляр, закрывается с сервером)",
        KompasInstanceMode.Attach => "attach (присоединение к запущенному КОМПАС)",
        _ => "shared (окно пользователя)"
    };
}
