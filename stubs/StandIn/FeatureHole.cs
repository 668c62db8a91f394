// Stand-in КОМПАС: отверстие.
using Kompas6Constants;
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.StandIn;

public sealed partial class FeatureHole : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        Vec3 c = V(Refs.FirstOrDefault()?.Point ?? throw Fail($"Не задан центр отверстия."));
        (Body body, Face face) = FaceAt(model, c, FaceKind.Plane) ?? throw Fail($"Центр {At(c)} не лежит на плоской грани тела.");
        Frame f = Along(c, -face.Direction);
        double r = Positive("Диаметр") / 2, head = 0, top;
        double depth = EndType == ksEndTypeEnum.etThroughAll ? Extent(body.Box(), c, f.Z).Hi : Positive("Глубина");
        if (depth <= Tol) throw Fail($"Тело за гранью не найдено.");
        switch (Kind)
        {
            case o3d_holeCounterbore:
                (top, head) = (Wider(Positive("Диаметр цековки") / 2, r), Shallow(Positive("Глубина цековки"), depth));
                Put(body, Piece.Cylinder(f, top, head, true));
                break;
            case o3d_holeCountersink:
                double sink = Positive("Угол зенковки");
                top = Wider(Positive("Диаметр зенковки") / 2, r);
                head = Shallow((top - r) / HalfAngleTan(sink), depth);
                Put(body, Piece.Cone(f, top, r, head, true));
                break;
            case o3d_holeConic:
                Put(body, Piece.Cone(f, r + depth * HalfAngleTan(Positive("Угол конуса")), r, depth, true));
                return;
        }
        Put(body, Piece.Cylinder(f with { Origin = f.Point(0, 0, head) }, r, depth - head, true));
    }

    private static double HalfAngleTan(double angle) => Math.Tan(Math.Min(angle, 179.999) * Math.PI / 360);

    private static double Wider(double head, double r) => head > r ? head : throw Fail($"Диаметр головки {2 * head} должен быть больше диаметра отверстия {2 * r}.");

    private static double Shallow(double head, double depth) => head < depth ? head : throw Fail($"Глубина головки {head} должна быть меньше глубины отверстия {depth}.");
}
