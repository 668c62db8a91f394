/*
 * Builds a text entity at the origin for measure_text. It first checks that text is non-empty,
 * height is in (0, 1e6) and widthFactor is in (0, 1e3); the negated checks also reject NaN. The
 * font name is normalized through SketchEntityInputs.Font.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Надпись для measure_text.</summary>
public static class TextMeasureInput
{
    public static SketchEntity For(string text, double height, string? fontName, double widthFactor, bool bold, bool italic) =>
        string.IsNullOrEmpty(text) || !(height > 0 && height < 1e6) || !(widthFactor > 0 && widthFactor < 1e3)
            ? throw new ArgumentException("Нужны непустой text, height > 0 (высота прописной, мм) и widthFactor > 0.")
            : new("text", [(0, 0)], Text: text, Height: height, FontName: SketchEntityInputs.Font(fontName), WidthFactor: widthFactor, Bold: bold, Italic: italic);
}
