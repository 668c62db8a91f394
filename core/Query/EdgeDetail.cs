/*
 * Edge with the two adjacent face references and optional radius and center.
 */
namespace Kompas.Mcp.Core.Query;

/// <summary>Ребро подробно.</summary>
public sealed record EdgeDetail : EdgeInfo
{
    public string? AdjacentFace1 { get; init; }
    public string? AdjacentFace2 { get; init; }
    public double? Radius { get; init; }
    public (double X, double Y, double Z)? Center { get; init; }
}
