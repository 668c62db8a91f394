namespace Kompas.Mcp.Core.Drawings;

/// <summary>Запись графы основной надписи: что просили, что прочитано обратно, принято ли.</summary>
public sealed record StampWrite(int ColumnId, string Requested, string Actual, bool Accepted);
