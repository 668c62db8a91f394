using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор вида осевой: axis | center.</summary>
public static class AxisKinds
{
    public static AxisKind Parse(string value) => EnumInput.Parse<AxisKind>(value, "kind");
}
