namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Разбор типа и ориентации сопряжения из слов инструмента и правила его значения.</summary>
public static class Mates
{
    /// <summary>coincidence | distance | concentric | parallel | perpendicular | angle | tangency.</summary>
    public static MateType Parse(string mateType) => mateType?.Trim().ToLowerInvariant() switch
    {
        "coincidence" => MateType.Coincidence,
        "distance" => MateType.Distance,
        "concentric" => MateType.Concentric,
        "parallel" => MateType.Parallel,
        "perpendicular" => MateType.Perpendicular,
        "angle" => MateType.Angle,
        "tangency" => MateType.Tangency,
        _ => throw new ArgumentException(
            $"Неизвестный тип сопряжения '{mateType}'. Допустимо: coincidence | distance | concentric | parallel | perpendicular | angle | tangency."),
    };

    /// <summary>closest | same | opposite; пусто — closest.</summary>
    public static MateAlignment ParseAlignment(string? orientation) => orientation?.Trim().ToLowerInvariant() switch
    {
        null or "" or "closest" => MateAlignment.Closest,
        "same" => MateAlignment.Same,
        "opposite" => MateAlignment.Opposite,
        _ => throw new ArgumentException(
            $"Неизвестная ориентация '{orientation}'. Допустимо: closest | same | opposite."),
    };

    /// <summary>Значение value нужно только расстоянию и углу.</summary>
    public static bool RequiresValue(MateType type) => type is MateType.Distance or MateType.Angle;

    /// <summary>Единица value: мм у расстояния, градусы у угла.</summary>
    public static string ValueUnit(MateType type) => type == MateType.Angle ? "град" : "мм";
}
