namespace Kompas.Mcp.Core.Modeling;

/// <summary>Плоскость эскиза, параллельная координатной: ось нормали и её знак.</summary>
public sealed record SketchPlane(CoordinateAxis Axis, bool NormalPositive)
{
    public bool GrowsTowardPositive(bool forward) => forward == NormalPositive;
}
