namespace Kompas.Mcp.Core.Drawings;

/// <summary>Непустая графа основной надписи; ManagedByModel — значение ведёт модель или вид.</summary>
public sealed record StampCell(int ColumnId, string Label, string Text, bool ManagedByModel);
