using System.Globalization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Точка модели, мм.</summary>
public readonly record struct Point3d(double X, double Y, double Z)
{
    public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X}, {Y}, {Z})");
}
