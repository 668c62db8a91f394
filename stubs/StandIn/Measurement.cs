// Stand-in КОМПАС (не КОМПАС): результат измерения для KompasAPI7.
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Расстояние, угол (NaN — нет) и две ближайшие точки.</summary>
public sealed record Measurement(double Distance, double Angle, double[] Point1, double[] Point2) : IMeasureResult7;
