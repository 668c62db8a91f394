namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Тип сопряжения компонентов сборки.</summary>
public enum MateType
{
    Coincidence,
    Distance,
    Concentric,
    Parallel,
    Perpendicular,
    Angle,
    Tangency,
}
