using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор формата листа: A0–A5 | user.</summary>
public static class PaperFormats
{
    public static PaperFormat Parse(string value) => EnumInput.Parse<PaperFormat>(value, "format");
}
