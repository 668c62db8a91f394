namespace Kompas.Mcp.Core.Modeling;

/// <summary>Что делать с телом примитива: отдельное тело, объединение, вычитание, пересечение.</summary>
public enum PrimitiveResult { New, Boss, Cut, Intersect }
