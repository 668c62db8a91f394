/*
 * Parses the wall side string into ThinSide through EnumInput under the name thinSide.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор стороны тонкой стенки.</summary>
public static class ThinSides
{
    public static ThinSide Parse(string side) => EnumInput.Parse<ThinSide>(side, "thinSide", "outward | inward | both");
}
