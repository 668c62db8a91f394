namespace Kompas.Mcp.Core.Drawings;

/// <summary>Осевая линия отрезком или центровая крестовина.</summary>
public enum AxisKind { Axis, Center }
