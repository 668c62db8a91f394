namespace Kompas.Mcp.Core.Query;

/// <summary>Сводка модели: объём, мм³.</summary>
public sealed record PartInfo(double Volume);
