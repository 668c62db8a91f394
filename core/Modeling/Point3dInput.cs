namespace Kompas.Mcp.Core.Modeling;

/// <summary>Точка из аргумента {x, y, z}.</summary>
public sealed class Point3dInput
{
    public double? X { get; set; }
    public double? Y { get; set; }
    public double? Z { get; set; }
}
