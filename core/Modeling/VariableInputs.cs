using System.Text.RegularExpressions;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор пакета set_variable до изменения модели.</summary>
public static partial class VariableInputs
{
    /// <summary>Непустой пакет; имя — буква или «_», затем буквы, цифры, «_»; выражение непустое; имена не повторяются.</summary>
    public static IReadOnlyList<VariableSpec> Parse(VariableInput[]? variables, string paramName)
    {
        if (variables is not { Length: > 0 })
            throw new ArgumentException("Пустой пакет: передайте хотя бы одну переменную {name, expression}.", paramName);
        var specs = new List<VariableSpec>();
        foreach (var v in variables)
        {
            var name = v?.Name?.Trim() ?? "";
            if (!Identifier().IsMatch(name))
                throw new ArgumentException(
                    $"Недопустимое имя переменной '{name}': буква или «_», затем буквы, цифры, «_».", paramName);
            if (string.IsNullOrWhiteSpace(v!.Expression))
                throw new ArgumentException($"У переменной '{name}' нет выражения: число или формула.", paramName);
            if (specs.Any(s => s.Name == name))
                throw new ArgumentException($"Переменная '{name}' задана в пакете дважды.", paramName);
            specs.Add(new(name, v.Expression.Trim(), v.Note, v.External, v.Information));
        }
        return specs;
    }

    [GeneratedRegex(@"^[\p{L}_][\p{L}\d_]*$")]
    private static partial Regex Identifier();
}
