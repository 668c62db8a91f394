namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Тип и ориентация сопряжения из слов инструмента и правила его значения.</summary>
public static class Mates
{
    public static MateType Parse(string mateType) => Words.Parse<MateType>(mateType, "Неизвестный тип сопряжения");

    /// <summary>Пусто — closest.</summary>
    public static MateAlignment ParseAlignment(string? orientation) => string.IsNullOrWhiteSpace(orientation)
        ? MateAlignment.Closest : Words.Parse<MateAlignment>(orientation, "Неизвестная ориентация");

    /// <summary>Значение нужно только расстоянию и углу.</summary>
    public static bool RequiresValue(MateType type) => type is MateType.Distance or MateType.Angle;

    public static string ValueUnit(MateType type) => type == MateType.Angle ? "град" : "мм";
}
