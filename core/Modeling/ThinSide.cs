namespace Kompas.Mcp.Core.Modeling;

/// <summary>Куда растёт тонкая стенка от контура.</summary>
public enum ThinSide { Outward, Inward, Both }
