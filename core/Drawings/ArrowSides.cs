using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор стороны стрелок: left | right.</summary>
public static class ArrowSides
{
    public static ArrowSide Parse(string value) => EnumInput.Parse<ArrowSide>(value, "arrowSide");
}
