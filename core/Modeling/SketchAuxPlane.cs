using System.Globalization;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Вспомогательная плоскость эскиза: под углом к базовой или через три вершины — проверки и описание.</summary>
public static class SketchAuxPlane
{
    public static AuxPlaneAxis ParseAxis(string planeAxis)
    {
        string key = planeAxis.Trim().ToUpperInvariant();
        if (key is "X" or "Y" or "Z") return new AuxPlaneAxis(key[0], null);
        if (key.StartsWith("EDGE:", StringComparison.Ordinal)
            && int.TryParse(key[5..], NumberStyles.None, CultureInfo.InvariantCulture, out int edge))
            return new AuxPlaneAxis(null, edge);
        throw new ArgumentException($"planeAxis='{planeAxis}' не поддерживается: X | Y | Z | edge:N (N — из list_edges).", nameof(planeAxis));
    }

    /// <summary>Три вершины, не лежащие на одной прямой.</summary>
    public static void ValidatePoints(IReadOnlyList<Point3d> points)
    {
        if (points.Count != 3)
            throw new ArgumentException($"planePoints: нужны ровно три вершины, передано {points.Count}.", "planePoints");
        Point3d n = Normal(points);
        if (Math.Sqrt(n.X * n.X + n.Y * n.Y + n.Z * n.Z) < 1e-9)
            throw new ArgumentException("planePoints: три вершины лежат на одной прямой — плоскость через них не определена.", "planePoints");
    }

    public static void CheckAngleInputs(bool plane, bool hasAngle, bool hasAxis, bool hasOffset)
    {
        if (hasAxis && !hasAngle)
            throw new ArgumentException("planeAxis задаётся только вместе с planeAngle.", "planeAxis");
        if (hasAngle && !plane)
            throw new ArgumentException("planeAngle поворачивает базовую плоскость: задайте plane (XOY | XOZ | YOZ).", "planeAngle");
        if (hasAngle && hasOffset)
            throw new ArgumentException("offset и planeAngle не сочетаются: задайте что-то одно.", "planeAngle");
    }

    public static void CheckOffsetBase(bool hasOffset, bool hasFaceOrPoint, bool hasPoints)
    {
        if (hasOffset && (hasFaceOrPoint || hasPoints))
            throw new ArgumentException("offset смещает только базовую плоскость plane: с faceIndex, точкой на грани и planePoints не сочетается.", "offset");
    }

    public static void ValidateAngle(ParameterInput angle)
    {
        if (!double.IsFinite(angle.Value) || Math.Abs(angle.Value) >= 360)
            throw new ArgumentException($"planeAngle={angle}: ожидается угол в градусах, по модулю меньше 360.", "planeAngle");
    }

    /// <summary>Координатная ось поворота лежит в базовой плоскости; ребро проверяет построение.</summary>
    public static void ValidateAxis(BasePlane plane, AuxPlaneAxis axis)
    {
        if (axis.Coordinate is { } c && !plane.ToString().Contains(c))
            throw new ArgumentException($"planeAxis={c} не лежит в плоскости {plane}: ось поворота — одна из осей плоскости.", "planeAxis");
    }

    public static string DescribePoints(IReadOnlyList<Point3d> points) => "плоскости через точки " + string.Join(", ", points);

    public static string DescribeAngle(BasePlane plane, ParameterInput angle, AuxPlaneAxis? axis) =>
        $"плоскости под углом {angle}° к {plane}" + (axis is null ? "" : $" вокруг {axis}");

    public static string DescribeNormal(Point3d normal) => string.Create(CultureInfo.InvariantCulture,
        $" Нормаль плоскости: ({normal.X:0.####}, {normal.Y:0.####}, {normal.Z:0.####}).");

    private static Point3d Normal(IReadOnlyList<Point3d> p)
    {
        (double ax, double ay, double az) = (p[1].X - p[0].X, p[1].Y - p[0].Y, p[1].Z - p[0].Z);
        (double bx, double by, double bz) = (p[2].X - p[0].X, p[2].Y - p[0].Y, p[2].Z - p[0].Z);
        return new Point3d(ay * bz - az * by, az * bx - ax * bz, ax * by - ay * bx);
    }
}
