using System.Globalization;
using System.Text.Json;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор размера из аргумента инструмента: число, строка-число или выражение.</summary>
public static class ParameterInputs
{
    /// <summary>Размер или <paramref name="fallback"/>, если аргумент не передан.</summary>
    public static ParameterInput Parse(object? raw, string parameter, double fallback) =>
        ParseOptional(raw, parameter) ?? new ParameterInput(fallback);

    /// <summary>Размер или <c>null</c>, если аргумент не передан.</summary>
    public static ParameterInput? ParseOptional(object? raw, string parameter) => raw switch
    {
        null or JsonElement { ValueKind: JsonValueKind.Null or JsonValueKind.Undefined } => null,
        JsonElement { ValueKind: JsonValueKind.Number } e => new ParameterInput(e.GetDouble()),
        JsonElement { ValueKind: JsonValueKind.String } e => FromText(e.GetString()!),
        string s => FromText(s),
        double or float or int or long or decimal => new ParameterInput(Convert.ToDouble(raw, CultureInfo.InvariantCulture)),
        _ => throw new ArgumentException($"{parameter}: ожидается число или выражение от переменных.", parameter),
    };

    /// <summary>Передан ли аргумент вообще.</summary>
    public static bool IsGiven(object? raw) => ParseOptional(raw, "") is not null;

    // Пустая строка — как не переданный аргумент; строка-число — число, иначе выражение.
    private static ParameterInput? FromText(string text) =>
        string.IsNullOrWhiteSpace(text) ? null
        : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? new ParameterInput(value)
        : new ParameterInput(0, text.Trim());
}
