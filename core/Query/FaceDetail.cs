namespace Kompas.Mcp.Core.Query;

/// <summary>Одна грань подробно: плюс число её рёбер.</summary>
public sealed record FaceDetail : FaceInfo
{
    public int EdgeCount { get; init; }
}
