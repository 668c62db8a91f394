namespace Kompas.Mcp.Core.Modeling;

/// <summary>Объект эскиза при чтении: тип и координаты текстом (пусто — координаты не разбираются).</summary>
public sealed record SketchPrimitive(string Type, string Geometry);
