namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Вспомогательный объект стороны сопряжения.</summary>
public enum MateDatum { PlaneXy, PlaneXz, PlaneYz, AxisX, AxisY, AxisZ, Origin }
