namespace Kompas.Mcp.Core.Vision;

/// <summary>Разбор формата растра: png | jpg | bmp | gif | tif.</summary>
public static class RasterImageFormats
{
    public static RasterImageFormat Parse(string value) => Drawings.EnumWords.Parse<RasterImageFormat>(value, "format");
}
