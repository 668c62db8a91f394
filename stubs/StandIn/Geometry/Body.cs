// Stand-in КОМПАС (не КОМПАС): геометрия заменителя — тело из кусков.
namespace Kompas.StandIn;

/// <summary>
/// Тело — список простых кусков со знаком. Объём, центр масс и габарит — суммы величин кусков; грани и рёбра — кусков,
/// кроме граней выреза вне материала; плоская грань, на которую лёг вырез или другой кусок, теряет его площадь.
/// </summary>
public sealed partial class Body
{
    private const double Tol = 1e-6;

    private (Piece[] Key, (List<Face>, List<Edge>, List<int[]>) Shape)? _built;

    public string Name { get; set; } = "";
    public List<Piece> Pieces { get; init; } = [];

    /// <summary>Цвет #RRGGBB числом и прозрачность 0…1.</summary>
    public int Color { get; set; } = 0xA8B4C0;
    public double Transparency { get; set; }

    public double Volume() => Pieces.Sum(p => p.Sign() * p.Volume());

    public Vec3 Centroid() => Volume() is var v && Math.Abs(v) < Tol ? Box().Centre
        : Pieces.Aggregate(default(Vec3), (s, p) => s + p.Centroid() * (p.Sign() * p.Volume())) / v;

    public Box3 Box() => Pieces.Where(p => !p.Cut).Aggregate(Box3.Empty, (b, p) => b.Union(p.Box()));
    public double Area() => Faces().Sum(f => f.Area);
    public IReadOnlyList<Face> Faces() => Shape().Faces;
    public IReadOnlyList<Edge> Edges() => Shape().Edges;

    /// <summary>Концы отрезков и дуг без повторов.</summary>
    public IReadOnlyList<Vec3> Vertices() => [.. Edges().Where(e => e.Kind != EdgeKind.Circle).SelectMany(e => new[] { e.Start, e.End })
        .DistinctBy(p => (Math.Round(p.X, 6), Math.Round(p.Y, 6), Math.Round(p.Z, 6)))];

    /// <summary>Треугольники всех кусков (вырезы вывернуты); Face — индекс грани тела или −1.</summary>
    public IEnumerable<Triangle> Triangles()
    {
        var (_, _, maps) = Build();
        return Pieces.SelectMany((p, i) => p.Triangles().Select(t =>
            p.Cut ? new Triangle(t.A, t.C, t.B, maps[i][t.Face]) : t with { Face = maps[i][t.Face] }));
    }

    /// <summary>Сечение плоскостью XY системы plane; null — плоскость тело не пересекает.</summary>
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

    private (List<Face> Faces, List<Edge> Edges) Shape()
    {
        var (faces, edges, _) = Build();
        return (faces, edges);
    }

    /// <summary>Грани и рёбра тела и для каждого куска — индекс грани тела по индексу его грани (−1 — грани нет).</summary>
    private (List<Face> Faces, List<Edge> Edges, List<int[]> Maps) Build()
    {
        // pieces are immutable records: the same list of the same pieces gives the same shape
        Piece[] key = [.. Pieces];
        if (_built is { } b && b.Key.SequenceEqual(key)) return b.Shape;
        var shape = Compute();
        _built = (key, shape);
        return shape;
    }

    private (List<Face> Faces, List<Edge> Edges, List<int[]> Maps) Compute()
    {
        List<Face> faces = [];
        List<(int Piece, int Local)> from = [];
        List<Edge> edges = [];
        List<int[]> maps = [];
        var solids = Pieces.Where(p => !p.Cut).ToList();
        for (int i = 0; i < Pieces.Count; i++)
        {
            Piece piece = Pieces[i];
            var (pf, pe) = piece.Topology();
            int[] map = new int[pf.Count];
            bool[] laid = new bool[pf.Count];
            for (int f = 0; f < pf.Count; f++)
            {
                Face face = pf[f] with { Piece = i };
                if (piece.Cut && face.Kind == FaceKind.Plane) face = face with { Direction = -face.Direction };
                int host = face.Kind != FaceKind.Plane ? -1 : faces.FindIndex(h => h.Kind == FaceKind.Plane && !Pieces[h.Piece].Cut
                    && h.Piece != i && h.Direction.Dot(face.Direction) < -1 + Tol && Math.Abs(h.Direction.Dot(face.Point - h.Point)) < Tol
                    && Pieces[h.Piece].Depth(face.Point) > -Tol);
                if (host >= 0)
                {
                    faces[host] = Shrink(faces[host], face, from[host]);
                    (map[f], laid[f]) = (host, true);
                }
                else if (piece.Cut && !solids.Any(s => s.Depth(face.Point) > Tol)) map[f] = -1;
                else
                {
                    map[f] = faces.Count;
                    faces.Add(face);
                    from.Add((i, f));
                }
            }
            foreach (Edge e in pe)
            {
                if (map[e.Face1] < 0 || map[e.Face2] < 0) continue;
                // a cut turns its edges inside out, except where it meets the face it was laid on; a laid-on piece likewise
                bool flip = piece.Cut ^ (laid[e.Face1] || laid[e.Face2]);
                edges.Add(e with { Face1 = map[e.Face1], Face2 = map[e.Face2], Turn = flip ? -e.Turn : e.Turn });
            }
            maps.Add(map);
        }
        faces = [.. faces.Select((f, k) => f with { Edges = [.. edges.Select((e, j) => (e, j)).Where(x => x.e.Face1 == k || x.e.Face2 == k).Select(x => x.j)] })];
        return (faces, edges, maps);
    }

    /// <summary>Плоская грань без площади легшей на неё грани; точка на грани уводится с закрытого места.</summary>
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
