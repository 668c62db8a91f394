namespace Kompas.Mcp.Core.Drawings;

/// <summary>Поставленное обозначение: вид, точка размещения (прочитана обратно) и текст или описание.</summary>
public sealed record DrawingAnnotationResult(int ViewNumber, (double X, double Y) Placement, string Value);
