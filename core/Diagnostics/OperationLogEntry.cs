using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Kompas.Mcp.Core.Diagnostics;

/// <summary>Запись журнала операций: одна строка JSON на вызов инструмента, чтение подсказки или ресурса.</summary>
public sealed class OperationLogEntry
{
    public DateTimeOffset Timestamp { get; init; }
    public required string Tool { get; init; }
    public required string Session { get; init; }
    public string? Protocol { get; init; }
    public string? Negotiated { get; init; }
    public string? Elicitation { get; init; }
    public JsonObject? Arguments { get; init; }

    [JsonIgnore]
    public TimeSpan Duration { get; init; }

    /// <summary>Длительность в миллисекундах — так она и пишется.</summary>
    [JsonPropertyName("durationMs")]
    public double DurationMs => Math.Round(Duration.TotalMilliseconds, 1);

    public bool Ok { get; init; }
    public string? Error { get; init; }

    /// <summary>Начало ответа.</summary>
    public string? Result { get; init; }
}
