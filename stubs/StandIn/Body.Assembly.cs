// Stand-in КОМПАС (не КОМПАС): общий объём двух тел сборки.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Body
{
    /// <summary>По сетке точек в общей части габаритов: доля лежащих в обоих телах.</summary>
    public double IntersectionVolume(IBody7 other)
    {
        const int n = 32;
        Body b = (Body)other;
        Box3 p = Box(), q = b.Box();
        Vec3 min = new(Math.Max(p.Min.X, q.Min.X), Math.Max(p.Min.Y, q.Min.Y), Math.Max(p.Min.Z, q.Min.Z));
        Vec3 s = new Vec3(Math.Min(p.Max.X, q.Max.X), Math.Min(p.Max.Y, q.Max.Y), Math.Min(p.Max.Z, q.Max.Z)) - min;
        if (s.X < 1e-9 || s.Y < 1e-9 || s.Z < 1e-9)
            return 0;
        int hits = 0;
        for (int i = 0; i < n * n * n; i++)
        {
            Vec3 at = min + new Vec3((i % n + 0.5) * s.X, (i / n % n + 0.5) * s.Y, (i / n / n + 0.5) * s.Z) / n;
            hits += Inside(at) && b.Inside(at) ? 1 : 0;
        }
        return hits * s.X * s.Y * s.Z / (n * n * n);
    }

    private bool Inside(Vec3 at) => Pieces.Any(x => !x.Cut && x.Depth(at) > 0) && !Pieces.Any(x => x.Cut && x.Depth(at) > 0);
}
