namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор вида осевой: axis | center.</summary>
public static class AxisKinds
{
    public static AxisKind Parse(string value) => EnumWords.Parse<AxisKind>(value, "kind");
}
