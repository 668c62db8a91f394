using System.Text.Json;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор хендла построения из аргумента: строка «sk_…»/«op_…», не число.</summary>
public static class BuildHandleInputs
{
    public static string Parse(object? raw, string parameter) =>
        ParseOptional(raw, parameter)
        ?? throw new ArgumentException($"{parameter}: не задан хендл — {Hint}", parameter);

    /// <summary>Хендл или <c>null</c>, если аргумент не передан.</summary>
    public static string? ParseOptional(object? raw, string parameter)
    {
        string? text = raw switch
        {
            null or JsonElement { ValueKind: JsonValueKind.Null or JsonValueKind.Undefined } => null,
            JsonElement { ValueKind: JsonValueKind.String } e => e.GetString(),
            string s => s,
            JsonElement e => throw new BuildHandleInputException($"{parameter}={e.GetRawText()}: {Hint}"),
            _ => throw new BuildHandleInputException($"{parameter}={raw}: {Hint}"),
        };
        if (string.IsNullOrWhiteSpace(text)) return null;
        text = text.Trim();
        return BuildHandles.TryParse(text, out _)
            ? text
            : throw new BuildHandleInputException($"{parameter}='{text}': {Hint}");
    }

    /// <summary>Хендлы по порядку; не переданный список — пустой.</summary>
    public static IReadOnlyList<string> ParseMany(object[]? raw, string parameter) =>
        (raw ?? []).Select((r, i) => Parse(r, $"{parameter}[{i}]")).ToList();

    private const string Hint =
        "нужен непрозрачный хендл из ответа инструмента («sk_…»/«op_…»), не число — help(topic=\"build-handles\").";
}
