using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор типа углового размера: min | max | more.</summary>
public static class AngleDimensionTypes
{
    public static AngleDimensionType Parse(string value) => EnumInput.Parse<AngleDimensionType>(value, "angleType");
}
