/*
 * Immutable model point in millimetres, printed with invariant-culture numbers.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Точка модели, мм.</summary>
public readonly record struct Point3d(double X, double Y, double Z)
{
    public override string ToString() => FormattableString.Invariant($"({X}, {Y}, {Z})");
}
