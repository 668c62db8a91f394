namespace Kompas.Mcp.Core.Query;

/// <summary>Грань подробно: с числом рёбер.</summary>
public sealed record FaceDetail : FaceInfo
{
    public int EdgeCount { get; init; }
}
