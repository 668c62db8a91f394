namespace Kompas.Mcp.Core.Query;

/// <summary>Сводка активной модели: объём, мм³.</summary>
public sealed record PartInfo(double Volume);
