namespace Kompas.Mcp.Core.Modeling;

/// <summary>Разбор слов-перечислений.</summary>
public static class EnumInput
{
    /// <summary>Слово без пробелов по краям, в нижнем регистре.</summary>
    public static string Key(string value, string parameter) =>
        string.IsNullOrWhiteSpace(value) ? throw new ArgumentException($"Параметр {parameter} пуст.") : value.Trim().ToLowerInvariant();

    // Не Enum.TryParse: он принимает и числа, и списки через запятую.
    internal static T Parse<T>(string? value, string parameter, string? accepted = null) where T : struct, Enum =>
        Enum.GetValues<T>().Cast<T?>().FirstOrDefault(t => string.Equals(t.ToString(), value?.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"Неизвестное значение {parameter} '{value}'. Допустимо: "
                + $"{accepted ?? string.Join(" | ", Enum.GetNames<T>().Select(n => n.ToLowerInvariant()))}.");
}
