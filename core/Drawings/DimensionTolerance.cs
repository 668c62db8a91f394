namespace Kompas.Mcp.Core.Drawings;

/// <summary>Допуск размера: поле допуска (Fit) или верхнее и нижнее отклонения.</summary>
public sealed record DimensionTolerance(ToleranceKind Kind, string Fit = "", double Upper = 0, double Lower = 0);
