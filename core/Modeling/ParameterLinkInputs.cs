namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор пакета link_parameter до изменения модели.</summary>
public static class ParameterLinkInputs
{
    /// <summary>Непустой пакет; у каждой связи непустые feature, parameter, expression; пара узел/параметр не повторяется.</summary>
    public static IReadOnlyList<ParameterLinkSpec> Parse(ParameterLinkInput[]? links, string paramName)
    {
        if (links is not { Length: > 0 })
            throw new ArgumentException("Пустой пакет: передайте хотя бы одну связь {feature, parameter, expression}.", paramName);
        var specs = new List<ParameterLinkSpec>();
        foreach (var l in links)
        {
            if (string.IsNullOrWhiteSpace(l?.Feature) || string.IsNullOrWhiteSpace(l.Parameter) || string.IsNullOrWhiteSpace(l.Expression))
                throw new ArgumentException(
                    "У каждой связи нужны feature (индекс или имя узла), parameter (имя из list_parameters) и expression.", paramName);
            var spec = new ParameterLinkSpec(l.Feature.Trim(), l.Parameter.Trim(), l.Expression.Trim());
            if (specs.Any(s => s.Feature == spec.Feature && s.Parameter == spec.Parameter))
                throw new ArgumentException($"Параметр «{spec.Parameter}» узла «{spec.Feature}» задан в пакете дважды.", paramName);
            specs.Add(spec);
        }
        return specs;
    }
}
