using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор вида разреза: cut | section.</summary>
public static class SectionKinds
{
    public static SectionKind Parse(string value) => EnumInput.Parse<SectionKind>(value, "kind");
}
