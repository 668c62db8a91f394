namespace Kompas.Mcp.Core.Drawings;

/// <summary>Какой угол меряет угловой размер: меньший, больший или рефлексный.</summary>
public enum AngleDimensionType { Min, Max, More }
