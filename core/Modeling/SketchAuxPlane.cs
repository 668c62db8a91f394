/*
 * Checks the inputs that place an auxiliary sketch plane: three points, or a base plane with an
 * offset or with an angle about an axis. It also builds Russian phrases describing that plane.
 * Each check throws ArgumentException naming the parameter; the Describe methods only format.
 */
using System.Globalization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Вспомогательная плоскость эскиза: проверки и описание.</summary>
public static class SketchAuxPlane
{
    /// <summary>
    /// Case and surrounding spaces are ignored. NumberStyles.None takes digits only, so "edge:12"
    /// gives edge 12, while "edge:-1" or "edge: 3" fail.
    /// </summary>
    public static AuxPlaneAxis ParseAxis(string planeAxis) => planeAxis.Trim().ToUpperInvariant() switch
    {
        [>= 'X' and <= 'Z' and var c] => new(c, null),
        var k when k.StartsWith("EDGE:") && int.TryParse(k[5..], NumberStyles.None, CultureInfo.InvariantCulture, out int edge) => new(null, edge),
        _ => throw new ArgumentException($"planeAxis='{planeAxis}': X | Y | Z | edge:N (N — из list_edges).", nameof(planeAxis)),
    };

    /// <summary>
    /// Exactly three points are required, and the squared length of (b−a)×(c−a) must reach 1e-18.
    /// For example, (0,0,0), (1,0,0), (2,0,0) give zero and fail.
    /// </summary>
    public static void ValidatePoints(IReadOnlyList<Point3d> p) => Check(p is not [var a, var b, var c]
        || Math.Pow((b.Y - a.Y) * (c.Z - a.Z) - (b.Z - a.Z) * (c.Y - a.Y), 2) + Math.Pow((b.Z - a.Z) * (c.X - a.X) - (b.X - a.X) * (c.Z - a.Z), 2)
        + Math.Pow((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X), 2) < 1e-18,
        "planePoints: нужны три вершины; эти лежат на одной прямой или их не три.", "planePoints");

    /// <summary>
    /// Checks run in order, so only the first broken rule is reported.
    /// </summary>
    public static void CheckAngleInputs(bool hasPlane, bool hasAngle, bool hasAxis, bool hasOffset)
    {
        Check(hasAxis && !hasAngle, "planeAxis задаётся только вместе с planeAngle.", "planeAxis");
        Check(hasAngle && !hasPlane, "planeAngle поворачивает базовую плоскость: задайте plane (XOY | XOZ | YOZ).", "planeAngle");
        Check(hasAngle && hasOffset, "offset и planeAngle не сочетаются: задайте что-то одно.", "planeAngle");
    }

    public static void CheckOffsetBase(bool hasOffset, bool hasFaceOrPoint, bool hasPoints) =>
        Check(hasOffset && (hasFaceOrPoint || hasPoints), "offset смещает только базовую плоскость plane.", "offset");

    /// <summary>
    /// The negated test also rejects NaN.
    /// </summary>
    public static void ValidateAngle(ParameterInput angle) =>
        Check(!(Math.Abs(angle.Value) < 360), $"planeAngle={angle}: градусы, по модулю меньше 360.", "planeAngle");

    /// <summary>
    /// The axis letter must occur in the plane's text form, so for a plane printed as XOY, Z fails.
    /// Edge axes have no coordinate and pass.
    /// </summary>
    public static void ValidateAxis(BasePlane plane, AuxPlaneAxis axis) => Check(axis.Coordinate is { } c && !plane.ToString().Contains(c),
        $"planeAxis={axis.Coordinate} не лежит в плоскости {plane}: ось поворота — одна из осей плоскости.", "planeAxis");

    public static string DescribePoints(IReadOnlyList<Point3d> points) => "плоскости через точки " + string.Join(", ", points);

    public static string DescribeAngle(BasePlane plane, ParameterInput angle, AuxPlaneAxis? axis) =>
        $"плоскости под углом {angle}° к {plane}" + (axis is null ? "" : $" вокруг {axis}");

    public static string DescribeNormal(Point3d n) => FormattableString.Invariant($" Нормаль плоскости: ({n.X:0.####}, {n.Y:0.####}, {n.Z:0.####}).");

    private static void Check(bool wrong, string message, string parameter)
    {
        if (wrong) throw new ArgumentException(message, parameter);
    }
}
