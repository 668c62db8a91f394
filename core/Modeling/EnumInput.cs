namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор слов-перечислений из аргументов инструментов.</summary>
public static class EnumInput
{
    /// <summary>Слово без пробелов по краям, в нижнем регистре; пустое — ошибка.</summary>
    public static string Key(string value, string parameter) =>
        string.IsNullOrWhiteSpace(value)
            ? throw new ArgumentException($"Параметр {parameter} пуст.")
            : value.Trim().ToLowerInvariant();

    /// <summary>Значение перечисления по его имени без учёта регистра.</summary>
    internal static T Parse<T>(string? value, string parameter, string accepted) where T : struct, Enum
    {
        string word = (value ?? "").Trim();
        // Enum.TryParse не годится: он принимает и числа, и списки через запятую.
        foreach (T item in Enum.GetValues<T>())
        {
            if (string.Equals(item.ToString(), word, StringComparison.OrdinalIgnoreCase))
                return item;
        }
        throw new ArgumentException($"Неизвестное значение {parameter} '{value}'. Допустимо: {accepted}.");
    }
}
