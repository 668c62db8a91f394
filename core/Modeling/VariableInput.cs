namespace Kompas.Mcp.Core.Modeling;

/// <summary>Переменная пакета set_variable от клиента; null — не менять.</summary>
public sealed record VariableInput(string? Name, string? Expression, string? Note = null, bool? External = null, bool? Information = null);
