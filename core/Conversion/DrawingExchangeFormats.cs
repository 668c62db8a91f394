namespace Kompas.Mcp.Core.Conversion;

/// <summary>Разбор и названия форматов плоских чертежей.</summary>
public static class DrawingExchangeFormats
{
    /// <summary>Формат по слову инструмента; <c>auto</c> — по расширению <paramref name="path"/>.</summary>
    public static DrawingExchangeFormat Parse(string format, string path)
    {
        var word = (format ?? "").Trim().ToLowerInvariant();
        if (word is "" or "auto") word = Path.GetExtension(path ?? "").TrimStart('.').ToLowerInvariant();
        return word == "dxf" ? DrawingExchangeFormat.Dxf : word == "dwg" ? DrawingExchangeFormat.Dwg
            : throw new ArgumentException($"Неизвестный формат чертежа '{word}'. Допустимо: auto | dxf | dwg.");
    }

    /// <summary>Название формата для ответа.</summary>
    public static string Describe(DrawingExchangeFormat format) => format.ToString().ToUpperInvariant();
}
