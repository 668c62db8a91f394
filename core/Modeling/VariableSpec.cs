namespace Kompas.Mcp.Core.Modeling;

/// <summary>Проверенная переменная; null — не менять.</summary>
public sealed record VariableSpec(string Name, string Expression, string? Note = null, bool? External = null, bool? Information = null);
