namespace Kompas.Mcp.Core.Modeling;

/// <summary>Куда наращивается тонкая стенка от контура эскиза.</summary>
public enum ThinSide { Outward, Inward, Both }
