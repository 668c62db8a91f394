namespace Kompas.Mcp.Core.Query;

/// <summary>Грань для адресации; нормаль — у плоской, радиус и ось — у граней вращения.</summary>
public record FaceInfo
{
    public required int Index { get; init; }
    public required string Type { get; init; }
    public double Area { get; init; }
    public double? Radius { get; init; }
    public (double X, double Y, double Z)? Normal { get; init; }
    public (double X, double Y, double Z)? Center { get; init; }
    /// <summary>Точка, лежащая на самой грани (центр может быть вне её).</summary>
    public (double X, double Y, double Z)? PointOnFace { get; init; }
    public FaceAxis? Axis { get; init; }
}
