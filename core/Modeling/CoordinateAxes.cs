namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор оси: X | Y | Z.</summary>
public static class CoordinateAxes
{
    public static CoordinateAxis Parse(string? axis) => EnumInput.Parse<CoordinateAxis>(axis, "axis", "X | Y | Z");
}
