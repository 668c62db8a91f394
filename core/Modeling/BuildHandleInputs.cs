/*
 * Turns a tool argument, given as a string or a JSON element, into a trimmed 'sk_'/'op_' handle;
 * null, JSON null or blank text mean absent, and anything else throws with a hint.
 */
using System.Text.Json;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Хендл построения из аргумента: строка «sk_…»/«op_…», не число.</summary>
public static class BuildHandleInputs
{
    private const string Hint = "нужен непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\").";

    public static string Parse(object? raw, string parameter) =>
        ParseOptional(raw, parameter) ?? throw new ArgumentException($"{parameter}: не задан хендл — {Hint}", parameter);

    /// <summary>
    /// JSON numbers, objects and any other types reach the last arm, and their raw value is echoed
    /// in the message.
    /// </summary>
    public static string? ParseOptional(object? raw, string parameter) => raw switch
    {
        null or JsonElement { ValueKind: JsonValueKind.Null or JsonValueKind.Undefined } => null,
        JsonElement { ValueKind: JsonValueKind.String } e => Text(e.GetString(), parameter),
        string s => Text(s, parameter),
        _ => throw new BuildHandleInputException($"{parameter}={(raw is JsonElement e ? e.GetRawText() : raw)}: {Hint}"),
    };

    /// <summary>
    /// A null array gives an empty list; each element is named with its index, e.g. sketches[1],
    /// and an absent element throws.
    /// </summary>
    public static IReadOnlyList<string> ParseMany(object[]? raw, string parameter) => [.. (raw ?? []).Select((r, i) => Parse(r, $"{parameter}[{i}]"))];

    private static string? Text(string? text, string parameter) => string.IsNullOrWhiteSpace(text) ? null
        : BuildHandles.TryParse(text, out string handle) ? handle : throw new BuildHandleInputException($"{parameter}='{text.Trim()}': {Hint}");
}
