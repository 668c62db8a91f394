namespace Kompas.Mcp.Core.Modeling;

/// <summary>Надпись для замера measure_text — примитив text с проверенными параметрами.</summary>
public static class TextMeasureInput
{
    public static SketchEntity For(string text, double height, string? fontName, double widthFactor, bool bold, bool italic)
    {
        if (string.IsNullOrEmpty(text))
            throw new ArgumentException("text пуст: замерять нечего.", nameof(text));
        if (!(height > 0) || !double.IsFinite(height))
            throw new ArgumentException("height — высота прописной буквы в мм, больше нуля.", nameof(height));
        if (!(widthFactor > 0) || !double.IsFinite(widthFactor))
            throw new ArgumentException("widthFactor — коэффициент ширины, больше нуля.", nameof(widthFactor));
        return new SketchEntity("text")
        {
            Points = [(0, 0)],
            Text = text,
            Height = height,
            FontName = string.IsNullOrWhiteSpace(fontName) ? null : fontName.Trim(),
            WidthFactor = widthFactor,
            Bold = bold,
            Italic = italic,
        };
    }
}
