namespace Kompas.Mcp.Core.Modeling;

/// <summary>Переменная после перестроения; Unused — ничего не ведёт.</summary>
public sealed record VariableResult(string Name, double Value, bool External, bool Information, bool Created, bool Unused);
