namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разрез (с тем, что за плоскостью) или сечение (только фигура в плоскости).</summary>
public enum SectionKind { Cut, Section }
