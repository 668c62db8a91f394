namespace Kompas.Mcp.Core.Modeling;

/// <summary>Результат примитива; значения — как у ksBooleanTypeEnum.</summary>
public enum PrimitiveResult { Boss, Cut, Intersect, New }
