namespace Kompas.Mcp.Core.Modeling;

/// <summary>Проверенная связь: узел дерева (индекс или имя), имя параметра, выражение.</summary>
public sealed record ParameterLinkSpec(string Feature, string Parameter, string Expression);
