namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор вида обработки знака шероховатости: delete | without | none.</summary>
public static class RoughSignTypes
{
    public static RoughSignType Parse(string value) => EnumWords.Parse<RoughSignType>(value, "signType");
}
