// Stand-in КОМПАС (не КОМПАС): растр с линиями и его запись в PNG.
using System.IO.Compression;
using System.Text;

namespace Kompas.StandIn;

/// <summary>Белый RGB-растр: линии цветом 0xRRGGBB, запись в PNG (ZLibStream, CRC32).</summary>
public sealed class PngCanvas(int width, int height)
{
    private readonly byte[] _rgb = [.. Enumerable.Repeat((byte)255, width * height * 3)];

    public int Width => width;
    public int Height => height;

    /// <summary>Отрезок в пикселях (y вниз); что вне растра — не рисуется.</summary>
    public void Line(double x1, double y1, double x2, double y2, int color = 0)
    {
        int n = (int)Math.Min(Math.Max(Math.Abs(x2 - x1), Math.Abs(y2 - y1)) + 1, 1e5);
        for (int i = 0; i <= n; i++)
        {
            int x = (int)Math.Round(x1 + (x2 - x1) * i / n), y = (int)Math.Round(y1 + (y2 - y1) * i / n), k = 3 * (y * width + x);
            if (x >= 0 && y >= 0 && x < width && y < height)
                (_rgb[k], _rgb[k + 1], _rgb[k + 2]) = ((byte)(color >> 16), (byte)(color >> 8), (byte)color);
        }
    }

    public byte[] Encode()
    {
        var raw = new MemoryStream();
        using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            for (int y = 0; y < height; y++)
                z.Write([0, .. _rgb.AsSpan(y * width * 3, width * 3)]);
        var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        Chunk(png, "IHDR", [.. BigEndian(width), .. BigEndian(height), 8, 2, 0, 0, 0]);
        Chunk(png, "IDAT", raw.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static byte[] BigEndian(int v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];

    private static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] body = [.. Encoding.ASCII.GetBytes(type), .. data];
        uint c = ~0u;
        foreach (byte b in body)
        {
            c ^= b;
            for (int k = 0; k < 8; k++) c = c >> 1 ^ (c & 1) * 0xEDB88320;
        }
        s.Write([.. BigEndian(data.Length), .. body, .. BigEndian((int)~c)]);
    }
}
