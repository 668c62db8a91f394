namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор ориентации линейного размера: horizontal | vertical | parallel.</summary>
public static class DimensionOrientations
{
    public static DimensionOrientation Parse(string value) => EnumWords.Parse<DimensionOrientation>(value, "orientation");
}
