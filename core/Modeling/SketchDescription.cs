namespace Kompas.Mcp.Core.Modeling;

/// <summary>Содержимое эскиза: (тип, координаты текстом) по порядку, габарит, мм.</summary>
public sealed record SketchDescription(
    IReadOnlyList<(string Type, string Geometry)> Primitives, double? MinX, double? MinY, double? MaxX, double? MaxY, bool GabaritComplete, bool WasClosed)
{
    public int Total => Primitives.Count;
}
