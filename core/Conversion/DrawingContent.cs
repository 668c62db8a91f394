using System.Globalization;

namespace Kompas.Mcp.Core.Conversion;

/// <summary>Состав плоского документа: число объектов по типам и габарит, мм.</summary>
public sealed record DrawingContent(IReadOnlyDictionary<string, int> Counts, double Width, double Height)
{
    /// <summary>Строка для ответа.</summary>
    public string Describe() => string.Create(CultureInfo.InvariantCulture,
        $"Состав: {string.Join(", ", Counts.Select(c => $"{c.Key} {c.Value}"))}; габарит {Width:F1}×{Height:F1} мм.");
}
