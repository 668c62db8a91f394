namespace Kompas.Mcp.Core.Embodiments;

/// <summary>Итог правки исполнений: таблица после неё, текущее и затронутое (null — нет).</summary>
public sealed record EmbodimentChange(IReadOnlyList<EmbodimentInfo> Embodiments, EmbodimentInfo? Current)
{
    public EmbodimentInfo? Previous { get; init; }
    public EmbodimentInfo? Added { get; init; }
    public EmbodimentInfo? Deleted { get; init; }
    public EmbodimentInfo? Renamed { get; init; }
    public bool AlreadyCurrent { get; init; }
}
