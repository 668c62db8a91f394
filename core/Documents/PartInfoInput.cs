namespace Kompas.Mcp.Core.Documents;

/// <summary>Проверка аргументов set_part_info до обращения к КОМПАС.</summary>
public static class PartInfoInput
{
    /// <summary>Плотнее осмия (22.6 г/см³) материалов нет: больше — почти наверняка кг/м³.</summary>
    private const double MaxDensity = 30;

    public static void Validate(string? name, string? marking, string? material, double? density)
    {
        if (name is null && marking is null && material is null && density is null)
            throw new ArgumentException("Нечего менять: передайте name, marking или material вместе с density.");
        if ((material is null) != (density is null))
            throw new ArgumentException("Материал задаётся вместе с плотностью: передайте и material, и density.");
        if (material is not null && string.IsNullOrWhiteSpace(material))
            throw new ArgumentException("Пустое название материала.");
        if (density is { } d && !(d > 0 && d <= MaxDensity))
            throw new ArgumentException(FormattableString.Invariant(
                $"Плотность {d} г/см³ невозможна: нужна положительная, не больше {MaxDensity} г/см³ (не кг/м³: сталь 7.86, PLA 1.24)."));
    }
}
