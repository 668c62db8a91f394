namespace Kompas.Mcp.Core.Embodiments;

/// <summary>
/// Итог правки исполнений: список после неё, текущее и затронутое исполнение (null — не найдено или не
/// относится к операции).
/// </summary>
public sealed record EmbodimentChange(IReadOnlyList<EmbodimentInfo> Embodiments, EmbodimentInfo? Current)
{
    public EmbodimentInfo? Previous { get; init; }
    public EmbodimentInfo? Added { get; init; }
    public EmbodimentInfo? Deleted { get; init; }
    public EmbodimentInfo? Renamed { get; init; }

    /// <summary>Запрошенное исполнение уже было текущим — ничего не менялось.</summary>
    public bool AlreadyCurrent { get; init; }
}
