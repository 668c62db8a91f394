namespace Kompas.Mcp.Core.Query;

/// <summary>Расстояние, мм, угол, град (если определён), и ближайшие точки.</summary>
public sealed record MeasureResult(double Distance, double? Angle, (double X, double Y, double Z) Point1, (double X, double Y, double Z) Point2);
