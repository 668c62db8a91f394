namespace Kompas.Mcp.Core.Modeling;

/// <summary>Связь в пакете link_parameter, как её прислал клиент: узел дерева, параметр, выражение.</summary>
public sealed record ParameterLinkInput(string? Feature, string? Parameter, string? Expression);
