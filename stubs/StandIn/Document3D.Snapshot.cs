// Stand-in КОМПАС (не КОМПАС): «окно» модели — рёбра кусков линиями в PNG.
using System.Text.Json.Serialization;

namespace Kompas.StandIn;

public sealed partial class Document3D
{
    /// <summary>По умолчанию окно смотрит вдоль (−1, −1, −1), Y вверх.</summary>
    [JsonIgnore]
    public double[] ViewOrientation { get; set; } = [1, 1, 1, 0, 1, 0];

    [JsonIgnore]
    public bool HideAllAuxiliaryGeom { get; set; } = true;

    /// <summary>Окно 800×600 при экранных 96 DPI; тела — рёбрами, вспомогательное — осями СК длиной 20 мм.</summary>
    public bool SaveAsToRasterFormat(string fileName, int resolution, bool greyScale)
    {
        // A name not ending in .png gives false in this stub, unlike КОМПАС, which also writes
        // raster formats such as BMP, JPEG and TIFF.
        if (!fileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) return false;
        double k = resolution == 0 ? 1 : resolution / 96.0;
        var png = new PngCanvas((int)(800 * k), (int)(600 * k));
        double[] o = ViewOrientation;
        Vec3 z = new Vec3(o[0], o[1], o[2]).Unit(), y = new(o[3], o[4], o[5]), up = (y - z * y.Dot(z)).Unit(), right = up.Cross(z);
        List<(Vec3 A, Vec3 B, int Color)> lines = [];
        foreach (Body b in TopPart.Bodies)
        {
            int c = greyScale ? 0 : (b.Color >> 1) & 0x7F7F7F;
            if (b.Edges().Count > 0)
                lines.AddRange(b.Edges().SelectMany(e => e.Points().Zip(e.Points().Skip(1), (p, q) => (p, q, c))));
            else
                // a mesh has no edges: draw where its triangles meet at over 20°
                lines.AddRange(b.Triangles().SelectMany(t => new[] { (t.A, t.B, N: t.Normal()), (t.B, t.C, N: t.Normal()), (t.C, t.A, N: t.Normal()) })
                    .GroupBy(e => (e.Item1.X, e.Item1.Y, e.Item1.Z).CompareTo((e.Item2.X, e.Item2.Y, e.Item2.Z)) < 0 ? (e.Item1, e.Item2) : (e.Item2, e.Item1))
                    .Where(g => g.Count() == 1 || g.First().N.Dot(g.Last().N) < 0.94).Select(g => (g.Key.Item1, g.Key.Item2, c)));
        }
        if (!HideAllAuxiliaryGeom)
            lines.AddRange(Enumerable.Range(0, 3).Select(i => (default(Vec3), Vec3.Axis(i) * 20, greyScale ? 0x808080 : 0xFF << (16 - 8 * i))));
        Box3 box = lines.Aggregate(Box3.Empty, (s, l) => s.Add(new(l.A.Dot(right), l.A.Dot(up), 0)).Add(new(l.B.Dot(right), l.B.Dot(up), 0)));
        double s = 0.9 * Math.Min(png.Width / Math.Max(box.Size.X, 1e-9), png.Height / Math.Max(box.Size.Y, 1e-9));
        (double X, double Y) P(Vec3 p) => (png.Width / 2 + (p.Dot(right) - box.Centre.X) * s, png.Height / 2 - (p.Dot(up) - box.Centre.Y) * s);
        foreach (var (a, b, c) in lines)
            png.Line(P(a).X, P(a).Y, P(b).X, P(b).Y, c);
        File.WriteAllBytes(fileName, png.Encode());
        return true;
    }
}
