// Stand-in КОМПАС: уклон.
namespace Kompas.StandIn;

public sealed partial class FeatureDraft : FeatureOperation
{
    /// <summary>
    /// Only planar faces lying across the neutral plane can be drafted in this stub, unlike КОМПАС,
    /// which also drafts curved faces.
    /// </summary>
    protected override void Make(Model3D model)
    {
        double angle = Positive("Угол уклона");
        if (angle >= 90) throw Fail($"Угол уклона должен быть меньше 90°, задано {angle}.");
        Vec3 m = DatumDir(Refs.FirstOrDefault()?.Datum);
        var faces = model.Faces;
        List<(Body, Piece)> wedges = [];
        foreach (int i in Refs.Skip(1).Select(r => r.Index ?? -1))
        {
            if (i < 0 || i >= faces.Count || faces[i].Face is not { Kind: FaceKind.Plane } face || Math.Abs(face.Direction.Unit().Dot(m)) > 1e-6)
                throw Fail($"Грань [{i}] не найдена, не плоская или не поперёк нейтральной плоскости.");
            Body body = faces[i].Body;
            Vec3 n = face.Direction.Unit(), w = n.Cross(m);
            var all = body.Edges();
            Vec3[] points = [.. face.Edges.SelectMany(j => new[] { all[j].Start, all[j].End, all[j].Middle })];
            double lo = points.Min(p => p.Dot(m)), hi = points.Max(p => p.Dot(m)), wlo = points.Min(p => p.Dot(w)), whi = points.Max(p => p.Dot(w));
            if (lo > Tol || hi < -Tol) throw Fail($"Грань [{i}] не пересекает нейтральную плоскость.");
            foreach ((int side, double reach) in new[] { (1, hi), (-1, -lo) }.Where(x => x.Item2 > Tol))
            {
                double slope = reach * Math.Tan(angle * Math.PI / 180) * (Forward ? 1 : -1);
                Contour wedge = new([Segment.Line(0, 0, 0, reach), Segment.Line(0, reach, slope, reach), Segment.Line(slope, reach, 0, 0)]);
                Vec3 o = n * n.Dot(face.Point) + w * (side > 0 ? wlo : whi);
                wedges.Add((body, new Prism(new Frame(o, n, m * side, n.Cross(m * side)), wedge, whi - wlo, !Forward)));
            }
        }
        wedges.ForEach(x => Put(x.Item1, x.Item2));
    }
}
