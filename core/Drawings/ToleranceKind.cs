namespace Kompas.Mcp.Core.Drawings;

/// <summary>Вид допуска размера: нет, поле допуска (H9), симметричный (±), отклонения (+a/-b).</summary>
public enum ToleranceKind { None, Fit, Symmetric, Deviations }
