namespace Kompas.Mcp.Core.Drawings;

/// <summary>Разбор слова параметра в значение перечисления: слово — имя значения без учёта регистра.</summary>
internal static class EnumWords
{
    public static T Parse<T>(string? value, string name) where T : struct, Enum
    {
        var word = (value ?? "").Trim();
        // Enum.TryParse не годится: он принимает и числа, и списки через запятую.
        foreach (var v in Enum.GetValues<T>())
            if (string.Equals(v.ToString(), word, StringComparison.OrdinalIgnoreCase))
                return v;
        throw new ArgumentException(
            $"Неизвестный {name} '{value}'. Допустимо: {string.Join(" | ", Enum.GetNames<T>().Select(n => n.ToLowerInvariant()))}.");
    }
}
