namespace Kompas.Mcp.Core.Appearance;

/// <summary>Тело, компонент или грань со своим цветом (#RRGGBB) и прозрачностью 0…1.</summary>
public sealed record ColoredObject(string Name, string Color, double Transparency);
