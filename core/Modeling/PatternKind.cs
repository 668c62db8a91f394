namespace Kompas.Mcp.Core.Modeling;

/// <summary>Вид копирования операций.</summary>
public enum PatternKind { Linear, Circular, Mirror }
