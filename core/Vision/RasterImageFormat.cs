namespace Kompas.Mcp.Core.Vision;

/// <summary>Формат растровой картинки.</summary>
public enum RasterImageFormat { Png, Jpg, Bmp, Gif, Tif }
