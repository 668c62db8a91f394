namespace Kompas.Mcp.Core.Modeling;

/// <summary>Содержимое эскиза: объекты по порядку, габарит (мм) и был ли эскиз закрыт.</summary>
public sealed record SketchDescription(
    IReadOnlyList<SketchPrimitive> Primitives,
    double? MinX,
    double? MinY,
    double? MaxX,
    double? MaxY,
    bool GabaritComplete,
    bool WasClosed)
{
    public int Total => Primitives.Count;
}
