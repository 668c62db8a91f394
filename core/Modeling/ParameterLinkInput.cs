namespace Kompas.Mcp.Core.Modeling;

/// <summary>Связь пакета link_parameter от клиента.</summary>
public sealed record ParameterLinkInput(string? Feature, string? Parameter, string? Expression);
