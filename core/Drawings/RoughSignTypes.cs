using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор вида обработки знака шероховатости: delete | without | none.</summary>
public static class RoughSignTypes
{
    public static RoughSignType Parse(string value) => EnumInput.Parse<RoughSignType>(value, "signType");
}
