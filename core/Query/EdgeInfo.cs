/*
 * Edge summary used for addressing and filtering: index, type, length, optional endpoints,
 * convexity word and the angle between its faces.
 */
namespace Kompas.Mcp.Core.Query;

/// <summary>Ребро для адресации; угол между гранями — град.</summary>
public record EdgeInfo
{
    public required int Index { get; init; }
    public required string Type { get; init; }
    public double Length { get; init; }
    public (double X, double Y, double Z)? Start { get; init; }
    public (double X, double Y, double Z)? End { get; init; }
    public string? Convexity { get; init; }
    public double? FacesAngle { get; init; }
}
