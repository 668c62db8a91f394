/*
 * Face summary used for addressing and filtering: index, type, area and optional radius, normal,
 * center, a point on the face and rotation axis.
 */
namespace Kompas.Mcp.Core.Query;

/// <summary>Грань для адресации.</summary>
public record FaceInfo
{
    public required int Index { get; init; }
    public required string Type { get; init; }
    public double Area { get; init; }
    public double? Radius { get; init; }
    public (double X, double Y, double Z)? Normal { get; init; }
    public (double X, double Y, double Z)? Center { get; init; }
    public (double X, double Y, double Z)? PointOnFace { get; init; }
    public FaceAxis? Axis { get; init; }
}
