// Stand-in КОМПАС: примитив.
using static Kompas6Constants.ksBooleanTypeEnum;
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.StandIn;

public sealed partial class FeaturePrimitive : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        Vec3 o = new(Value("X"), Value("Y"), Value("Z"));
        Frame along = Along(o, DatumDir(Refs.FirstOrDefault()?.Datum ?? o3d_axisOZ) * (Forward ? 1 : -1));
        Piece piece = Kind switch
        {
            o3d_block => Piece.Block(Frame.World with { Origin = Forward ? o : o - Vec3.Axis(2) * Positive("Высота") },
                Positive("Длина"), Positive("Ширина"), Positive("Высота")),
            o3d_cylinder => Piece.Cylinder(along, Positive("Диаметр") / 2, Positive("Высота")),
            o3d_cone => Piece.Cone(along, Positive("Диаметр") / 2, 0, Positive("Высота")),
            _ => Piece.Sphere(Frame.World with { Origin = o }, Positive("Диаметр") / 2),
        };
        bool cut = BooleanType == bo_Subtraction;
        if (BooleanType == bo_Intersection) Intersect(model, piece);
        else if (BooleanType != bo_NewBody) Add(model, piece with { Cut = cut }, cut);
        else
        {
            model.Bodies.Add(new Body { Name = $"Тело:{model.Bodies.Count + 1}" });
            Put(model.Bodies[^1], piece);
        }
    }

    private void Intersect(Model3D model, Piece piece)
    {
        // Intersection here compares bounding boxes only and replaces the first overlapping body
        // with the overlap box or the primitive; a real intersection keeps the bodies' actual
        // common volume.
        Box3 p = piece.Box();
        foreach (Body body in model.Bodies)
        {
            Box3 b = body.Box();
            Vec3 lo = new(Math.Max(b.Min.X, p.Min.X), Math.Max(b.Min.Y, p.Min.Y), Math.Max(b.Min.Z, p.Min.Z));
            Vec3 hi = new(Math.Min(b.Max.X, p.Max.X), Math.Min(b.Max.Y, p.Max.Y), Math.Min(b.Max.Z, p.Max.Z)), size = hi - lo;
            if (size.X <= Tol || size.Y <= Tol || size.Z <= Tol) continue;
            if (size == b.Size) return;
            body.Pieces.Clear();
            Put(body, size == p.Size ? piece : Piece.Block(Frame.World with { Origin = lo }, size.X, size.Y, size.Z));
            return;
        }
        throw Fail($"Примитив не пересекается ни с одним телом.");
    }
}
