using System.Text.RegularExpressions;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор пакета set_variable.</summary>
public static partial class VariableInputs
{
    /// <summary>
    /// Parse supplies the per-item rule to Batch: trimmed name must match Identifier and the
    /// expression must be non-blank; it is stored trimmed.
    /// </summary>
    public static IReadOnlyList<VariableSpec> Parse(VariableInput[]? variables, string paramName) =>
        Batch(variables, paramName, "переменную {name, expression}", v =>
        {
            // A null item gives an empty name, which fails the identifier check.
            var name = v?.Name?.Trim() ?? "";
            if (!Identifier().IsMatch(name))
                throw new ArgumentException($"Недопустимое имя переменной '{name}': буква или «_», затем буквы, цифры, «_».", paramName);
            return string.IsNullOrWhiteSpace(v!.Expression)
                ? throw new ArgumentException($"У переменной '{name}' нет выражения: число или формула.", paramName)
                : new VariableSpec(name, v.Expression.Trim(), v.Note, v.External, v.Information);
        }, s => s.Name, s => $"Переменная '{s.Name}' задана в пакете дважды.");

    /// <summary>
    /// Batch rejects a null or empty array, parses items in order and throws on the first key
    /// already seen. String keys compare exactly and case-sensitively.
    /// </summary>
    internal static List<T> Batch<TIn, T>(TIn[]? items, string paramName, string what, Func<TIn, T> parse, Func<T, object> key, Func<T, string> twice)
    {
        if (items is not { Length: > 0 })
            throw new ArgumentException($"Пустой пакет: передайте хотя бы одну {what}.", paramName);
        HashSet<object> seen = [];
        // The duplicate check runs after parsing, so an invalid item fails before a later
        // duplicate is noticed.
        return [.. items.Select(i => parse(i) is var s && seen.Add(key(s)) ? s : throw new ArgumentException(twice(s), paramName))];
    }

    /// <summary>
    /// A Unicode letter or underscore, then letters, digits or underscores.
    /// </summary>
    [GeneratedRegex(@"^[\p{L}_][\p{L}\d_]*$")]
    private static partial Regex Identifier();
}
