namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор типа углового размера: min | max | more.</summary>
public static class AngleDimensionTypes
{
    public static AngleDimensionType Parse(string value) => EnumWords.Parse<AngleDimensionType>(value, "angleType");
}
