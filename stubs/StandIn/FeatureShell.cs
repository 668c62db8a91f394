// Stand-in КОМПАС: оболочка.
namespace Kompas.StandIn;

public sealed partial class FeatureShell : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        double t = Positive("Толщина");
        var faces = model.Faces;
        // the body of the first face given
        Body body = faces.ElementAtOrDefault(Refs.FirstOrDefault()?.Index ?? -1).Body ?? model.Bodies.FirstOrDefault() ?? throw Fail($"Нет тела для оболочки.");
        Box3 box = body.Box();
        double[] lo = [t, t, t], hi = [t, t, t];
        foreach (FeatureRef at in Refs)
        {
            Face f = at.Index is { } i && i >= 0 && i < faces.Count && faces[i].Body == body && faces[i].Face.Kind == FaceKind.Plane
                ? faces[i].Face : throw Fail($"Грань [{at.Index}] не найдена или не плоская грань тела.");
            Vec3 n = f.Direction.Unit();
            int k = Enumerable.Range(0, 3).MaxBy(j => Math.Abs(n[j]));
            // Only faces on the body's axis-aligned box can be opened, and the result is a box
            // minus a box; a real shell offsets the body's actual faces.
            if (Math.Abs(Math.Abs(n[k]) - 1) > 1e-9 || Math.Abs(f.Point[k] - (n[k] > 0 ? box.Max[k] : box.Min[k])) > Tol)
                throw Fail($"Грань [{at.Index}] не лежит на габарите тела: stand-in открывает только такие.");
            (n[k] > 0 ? hi : lo)[k] = 0;
        }
        Vec3 min = box.Min, max = box.Max, dlo = V(lo), dhi = V(hi);
        (Vec3 a, Vec3 b) = Forward ? (min - dlo, max + dhi) : (min + dlo, max - dhi);
        Vec3 inner = Forward ? max - min : b - a;
        if (inner.X <= Tol || inner.Y <= Tol || inner.Z <= Tol) throw Fail($"Толщина {t} не меньше половины габарита тела.");
        if (Forward)
        {
            body.Pieces.Clear();
            Put(body, Piece.Block(Frame.World with { Origin = a }, b.X - a.X, b.Y - a.Y, b.Z - a.Z));
        }
        Put(body, Piece.Block(Frame.World with { Origin = Forward ? min : a }, inner.X, inner.Y, inner.Z, true));
    }
}
