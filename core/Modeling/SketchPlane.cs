namespace Kompas.Mcp.Core.Modeling;

/// <summary>Плоскость эскиза, параллельная координатной: ось нормали и её направление.</summary>
/// <param name="Axis">Ось, вдоль которой смотрит нормаль плоскости.</param>
/// <param name="NormalPositive">Нормаль направлена в сторону роста координаты.</param>
public sealed record SketchPlane(CoordinateAxis Axis, bool NormalPositive)
{
    /// <summary>Растёт ли выдавливание в сторону роста координаты оси.</summary>
    public bool GrowsTowardPositive(bool forward) => forward == NormalPositive;
}
