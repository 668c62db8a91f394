/*
 * Turns loosely typed input (JSON elements, strings or boxed numbers) into a ParameterInput. Null,
 * JSON null or undefined, and blank strings all mean not given.
 */
using System.Globalization;
using System.Text.Json;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор размера: число, строка-число или выражение; пустая строка — не задан.</summary>
public static class ParameterInputs
{
    /// <summary>
    /// The fallback applies only when the input is absent; an unsupported type still throws.
    /// </summary>
    public static ParameterInput Parse(object? raw, string parameter, double fallback) => ParseOptional(raw, parameter) ?? new(fallback);

    public static ParameterInput? ParseOptional(object? raw, string parameter) => raw switch
    {
        null or JsonElement { ValueKind: JsonValueKind.Null or JsonValueKind.Undefined } => null,
        JsonElement { ValueKind: JsonValueKind.Number } e => new(e.GetDouble()),
        JsonElement { ValueKind: JsonValueKind.String } e => FromText(e.GetString()!),
        string s => FromText(s),
        double or float or int or long or decimal => new(Convert.ToDouble(raw, CultureInfo.InvariantCulture)),
        _ => throw new ArgumentException($"{parameter}: ожидается число или выражение от переменных.", parameter),
    };

    public static bool IsGiven(object? raw) => ParseOptional(raw, "") is not null;

    /// <summary>
    /// Text that parses as an invariant-culture float, such as "1e2", becomes the value 100.
    /// Anything else, such as "L/2", becomes a trimmed expression with value 0.
    /// </summary>
    private static ParameterInput? FromText(string text) => string.IsNullOrWhiteSpace(text) ? null
        : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? new(value) : new(0, text.Trim());
}
