namespace Kompas.Mcp.Core.Query;

/// <summary>Что выделено в окне активного документа: описание каждого объекта.</summary>
public sealed record SelectionSnapshot(IReadOnlyList<string> Items);
