namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Вспомогательный объект стороны сопряжения: плоскость, ось или начало координат.</summary>
public enum MateDatum
{
    PlaneXy,
    PlaneXz,
    PlaneYz,
    AxisX,
    AxisY,
    AxisZ,
    Origin,
}
