/*
 * Checks a link_parameter batch through VariableInputs.Batch. Each link needs a non-blank feature,
 * parameter and expression, all trimmed. The (feature, parameter) pair is passed as the key
 * together with its message for a pair given twice.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор пакета link_parameter.</summary>
public static class ParameterLinkInputs
{
    public static IReadOnlyList<ParameterLinkInput> Parse(ParameterLinkInput[]? links, string paramName) =>
        VariableInputs.Batch(links, paramName, "связь {feature, parameter, expression}",
            l => string.IsNullOrWhiteSpace(l?.Feature) || string.IsNullOrWhiteSpace(l.Parameter) || string.IsNullOrWhiteSpace(l.Expression)
                ? throw new ArgumentException("У каждой связи нужны feature (индекс или имя узла), parameter (имя из list_parameters) и expression.", paramName)
                : new ParameterLinkInput(l.Feature.Trim(), l.Parameter.Trim(), l.Expression.Trim()),
            s => (s.Feature, s.Parameter), s => $"Параметр «{s.Parameter}» узла «{s.Feature}» задан в пакете дважды.");
}
