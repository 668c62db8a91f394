using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор ориентации линейного размера: horizontal | vertical | parallel.</summary>
public static class DimensionOrientations
{
    public static DimensionOrientation Parse(string value) => EnumInput.Parse<DimensionOrientation>(value, "orientation");
}
