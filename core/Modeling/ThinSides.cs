namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор стороны тонкой стенки: outward | inward | both.</summary>
public static class ThinSides
{
    public static ThinSide Parse(string side) => EnumInput.Parse<ThinSide>(side, "thinSide", "outward | inward | both");
}
