using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Vision;

/// <summary>Разбор формата растра: png | jpg | bmp | gif | tif.</summary>
public static class RasterImageFormats
{
    public static RasterImageFormat Parse(string value) => EnumInput.Parse<RasterImageFormat>(value, "format");
}
