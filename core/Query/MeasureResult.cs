namespace Kompas.Mcp.Core.Query;

/// <summary>Минимальное расстояние, мм, угол, град (где определён), и две ближайшие точки.</summary>
public sealed record MeasureResult(
    double Distance,
    double? Angle,
    (double X, double Y, double Z) Point1,
    (double X, double Y, double Z) Point2);
