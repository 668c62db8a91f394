namespace Kompas.Mcp.Core.Drawings;

/// <summary>Пересказ технических требований.</summary>
public static class TechnicalRequirementsText
{
    /// <summary>Число пунктов (непустых строк) словами: «3 пункта»; пустой блок — «пунктов нет».</summary>
    public static string Describe(string? text)
    {
        var n = (text ?? "").Split('\n').Count(l => !string.IsNullOrWhiteSpace(l));
        if (n == 0)
            return "пунктов нет";
        var word = (n % 100 is >= 11 and <= 14) ? "пунктов"
            : (n % 10) switch { 1 => "пункт", 2 or 3 or 4 => "пункта", _ => "пунктов" };
        return $"{n} {word}";
    }
}
