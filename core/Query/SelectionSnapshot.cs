namespace Kompas.Mcp.Core.Query;

/// <summary>Выделенное в окне: описание каждого объекта.</summary>
public sealed record SelectionSnapshot(IReadOnlyList<string> Items);
