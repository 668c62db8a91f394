namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Положение компонента {начало, ось X, ось Y}: из углов rx→ry→rz вокруг своих осей, град, и обратно.</summary>
internal static class Placement
{
    // columns X and Y of Rx·Ry·Rz: each turn is about the axes already turned
    public static double[] Of(double x, double y, double z, double rx, double ry, double rz)
    {
        var ((sa, ca), (sb, cb), (sc, cc)) = (Math.SinCos(rx * Math.PI / 180), Math.SinCos(ry * Math.PI / 180), Math.SinCos(rz * Math.PI / 180));
        return [x, y, z, cb * cc, ca * sc + sa * sb * cc, sa * sc - ca * sb * cc, -cb * sc, ca * cc - sa * sb * sc, sa * cc + ca * sb * sc];
    }

    public static (double X, double Y, double Z) Transform(double[] p, double x, double y, double z, bool toWorld)
    {
        double[] k = AxisZ(p);
        if (toWorld)
            return (Round(p[0] + p[3] * x + p[6] * y + k[0] * z), Round(p[1] + p[4] * x + p[7] * y + k[1] * z), Round(p[2] + p[5] * x + p[8] * y + k[2] * z));
        (x, y, z) = (x - p[0], y - p[1], z - p[2]);
        return (Round(x * p[3] + y * p[4] + z * p[5]), Round(x * p[6] + y * p[7] + z * p[8]), Round(x * k[0] + y * k[1] + z * k[2]));
    }

    public static (double Rx, double Ry, double Rz) Angles(double[] p) => AxisZ(p) is var k
        ? (Deg(Math.Atan2(-k[1], k[2])), Deg(Math.Asin(Math.Clamp(k[0], -1, 1))), Deg(Math.Atan2(-p[6], p[3]))) : default;

    private static double Deg(double radians) => Round(radians * 180 / Math.PI);

    // rounding off the float dust keeps -0 and 1e-17 out of the answers
    private static double Round(double v) => Math.Round(v, 9) + 0;

    private static double[] AxisZ(double[] p) => [p[4] * p[8] - p[5] * p[7], p[5] * p[6] - p[3] * p[8], p[3] * p[7] - p[4] * p[6]];
}
