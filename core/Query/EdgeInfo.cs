namespace Kompas.Mcp.Core.Query;

/// <summary>Ребро для адресации; выпуклость и угол между гранями — где их две.</summary>
public record EdgeInfo
{
    public required int Index { get; init; }
    public required string Type { get; init; }
    public double Length { get; init; }
    public (double X, double Y, double Z)? Start { get; init; }
    public (double X, double Y, double Z)? End { get; init; }
    /// <summary>convex | concave | smooth.</summary>
    public string? Convexity { get; init; }
    /// <summary>Угол между смежными гранями, град.</summary>
    public double? FacesAngle { get; init; }
}
