using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор направления полки выноски: auto | right | left | up | down.</summary>
public static class ShelfDirections
{
    public static ShelfDirection Parse(string value) => EnumInput.Parse<ShelfDirection>(value, "shelfDirection");
}
