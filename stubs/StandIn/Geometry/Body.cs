// Stand-in КОМПАС: геометрия — тело из кусков; плоская грань, на которую лёг другой кусок, теряет его площадь.
namespace Kompas.StandIn;

public sealed partial class Body
{
    private const double Tol = 1e-6;
    private (Piece[] Key, (List<Face> Faces, List<Edge> Edges, List<int[]> Maps) Shape)? _built;

    public string Name { get; set; } = "";
    public List<Piece> Pieces { get; init; } = [];
    public int Color { get; set; } = 0xA8B4C0;
    public double Transparency { get; set; }

    /// <summary>
    /// Volume sums signed piece volumes, so overlapping solid pieces each count in full, whereas a
    /// real body counts shared space once.
    /// </summary>
    public double Volume() => Pieces.Sum(p => p.Sign() * p.Volume());
    public Vec3 Centroid() => Volume() is var v && Math.Abs(v) < Tol ? Box().Centre : Pieces.Aggregate(default(Vec3), (s, p) => s + p.Centroid() * (p.Sign() * p.Volume())) / v;
    /// <summary>
    /// Cut pieces are left out, so cutting never shrinks this box, unlike a real body's bounding
    /// box.
    /// </summary>
    public Box3 Box() => Pieces.Where(p => !p.Cut).Aggregate(Box3.Empty, (b, p) => b.Union(p.Box()));
    public double Area() => Faces().Sum(f => f.Area);
    public IReadOnlyList<Face> Faces() => Build().Faces;
    public IReadOnlyList<Edge> Edges() => Build().Edges;

    public IReadOnlyList<Vec3> Vertices() => [.. Edges().Where(e => e.Kind != EdgeKind.Circle).SelectMany(e => new[] { e.Start, e.End })
        .DistinctBy(p => (Math.Round(p.X, 6), Math.Round(p.Y, 6), Math.Round(p.Z, 6)))];

    public IEnumerable<Triangle> Triangles()
    {
        var maps = Build().Maps;
        return Pieces.SelectMany((p, i) => p.Triangles().Select(t => p.Cut ? new Triangle(t.A, t.C, t.B, maps[i][t.Face]) : t with { Face = maps[i][t.Face] }));
    }

    public SectionProps? Section(Frame plane)
    {
        Moments m = default;
        Box3 box = Box3.Empty;
        foreach (Piece p in Pieces)
        {
            var (pm, pb) = p.Section(plane);
            m += pm * p.Sign();
            if (!p.Cut) box = box.Union(pb);
        }
        if (m.Area < Tol) return null;
        var (u, v, uv) = m.Central;
        return new(m.Area, plane.Point(m.Centre), box, u, v, uv);
    }

    private (List<Face> Faces, List<Edge> Edges, List<int[]> Maps) Build()
    {
        Piece[] key = [.. Pieces];
        if (_built is { } b && b.Key.SequenceEqual(key)) return b.Shape;
        List<Face> faces = [];
        List<(int Piece, int Local)> from = [];
        List<Edge> edges = [];
        List<int[]> maps = [];
        for (int i = 0; i < Pieces.Count; i++)
        {
            Piece piece = Pieces[i];
            var (pf, pe) = piece.Topology();
            int[] map = new int[pf.Count];
            bool[] laid = new bool[pf.Count];
            for (int f = 0; f < pf.Count; f++)
            {
                Face face = pf[f] with { Piece = i, Direction = piece.Cut && pf[f].Kind == FaceKind.Plane ? -pf[f].Direction : pf[f].Direction };
                int host = face.Kind != FaceKind.Plane ? -1 : faces.FindIndex(h => h.Kind == FaceKind.Plane && !Pieces[h.Piece].Cut
                    && h.Piece != i && h.Direction.Dot(face.Direction) < -1 + Tol && Math.Abs(h.Direction.Dot(face.Point - h.Point)) < Tol
                    && Pieces[h.Piece].Depth(face.Point) > -Tol);
                if (host >= 0) (faces[host], map[f], laid[f]) = (Shrink(faces[host], face, from[host]), host, true);
                else if (piece.Cut && !Pieces.Any(s => !s.Cut && s.Depth(face.Point) > Tol)) map[f] = -1;
                else
                {
                    map[f] = faces.Count;
                    faces.Add(face);
                    from.Add((i, f));
                }
            }
            foreach (Edge e in pe.Where(e => map[e.Face1] >= 0 && map[e.Face2] >= 0))
                edges.Add(e with { Face1 = map[e.Face1], Face2 = map[e.Face2], Turn = piece.Cut ^ (laid[e.Face1] || laid[e.Face2]) ? -e.Turn : e.Turn });
            maps.Add(map);
        }
        faces = [.. faces.Select((f, k) => f with { Edges = [.. edges.Select((e, j) => (e, j)).Where(x => x.e.Face1 == k || x.e.Face2 == k).Select(x => x.j)] })];
        _built = (key, (faces, edges, maps));
        return (faces, edges, maps);
    }

    private Face Shrink(Face host, Face laid, (int Piece, int Local) from)
    {
        double a = host.Area - laid.Area;
        Face shrunk = a > Tol ? host with { Area = a, Centre = (host.Centre * host.Area - laid.Centre * laid.Area) / a } : host;
        Piece over = Pieces[laid.Piece];
        if (over.Depth(host.Point) < -Tol) return shrunk;
        Triangle? free = Pieces[from.Piece].Triangles().FirstOrDefault(t => t.Face == from.Local && over.Depth((t.A + t.B + t.C) / 3) < -Tol);
        return free is null ? shrunk : shrunk with { Point = (free.A + free.B + free.C) / 3 };
    }
}
