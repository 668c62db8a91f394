/*
 * Checks set_part_info arguments before any KOMPAS call and throws the first broken rule.
 */
namespace Kompas.Mcp.Core.Documents;

/// <summary>Проверка аргументов set_part_info.</summary>
public static class PartInfoInput
{
    public static void Validate(string? name, string? marking, string? material, double? density)
    {
        // The rules apply in order: something to change, material and density together, a
        // non-blank material, and density in (0, 30]; 7860 fails as kg/m³ while 7.86 passes, and
        // NaN fails since both comparisons are false.
        var error = name is null && marking is null && material is null && density is null ? "Нечего менять: передайте name, marking или material вместе с density."
            : (material is null) != (density is null) ? "Материал задаётся вместе с плотностью: передайте и material, и density."
            : material?.Trim() == "" ? "Пустое название материала."
            // Плотнее осмия (22.6) нет: больше — это кг/м³.
            : density is { } d && !(d > 0 && d <= 30) ? FormattableString.Invariant($"Плотность {d} г/см³ невозможна: нужна положительная, не больше 30 г/см³ (не кг/м³: сталь 7.86, PLA 1.24).")
            : null;
        if (error is not null)
            throw new ArgumentException(error);
    }
}
