namespace Kompas.Mcp.Core.Query;

/// <summary>Тело модели и его индекс.</summary>
public sealed record BodyInfo(int Index, string Name);
