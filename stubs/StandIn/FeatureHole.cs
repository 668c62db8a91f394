// Stand-in КОМПАС: отверстие без эскиза, не сам КОМПАС.
using Kompas6Constants;
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.StandIn;

/// <summary>
/// Отверстие в точке на плоской грани, внутрь тела по её нормали: простое, с цековкой, с зенковкой, коническое
/// («Диаметр» у дна). Куски — вырезы цилиндров и конусов; насквозь — до дальнего края тела.
/// </summary>
public sealed partial class FeatureHole : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        double[] at = Refs.FirstOrDefault()?.Point ?? throw new InvalidOperationException("Не задан центр отверстия.");
        Vec3 c = new(at[0], at[1], at[2]);
        (Body body, Face face) = FaceAt(model, c, FaceKind.Plane)
            ?? throw new InvalidOperationException($"Центр {At(c)} не лежит на плоской грани тела.");
        Frame f = Along(c, -face.Direction);
        double r = Positive("Диаметр") / 2;
        double depth = EndType == ksEndTypeEnum.etThroughAll ? Extent(body.Box(), c, f.Z).Hi : Positive("Глубина");
        if (depth <= Tol)
            throw new InvalidOperationException("Тело за гранью не найдено.");
        double head = 0, top = r;
        switch (Kind)
        {
            case o3d_holeCounterbore:
                (top, head) = (Positive("Диаметр цековки") / 2, Positive("Глубина цековки"));
                Put(body, Piece.Cylinder(f, Wider(top, r), Shallow(head, depth), true));
                break;
            case o3d_holeCountersink:
                double sink = Positive("Угол зенковки");
                top = Wider(Positive("Диаметр зенковки") / 2, r);
                head = Shallow((top - r) / Math.Tan(Math.Min(sink, 179.999) * Math.PI / 360), depth);
                Put(body, Piece.Cone(f, top, r, head, true));
                break;
            case o3d_holeConic:
                Put(body, Piece.Cone(f, r + depth * Math.Tan(Math.Min(Positive("Угол конуса"), 179.999) * Math.PI / 360), r, depth, true));
                return;
        }
        Put(body, Piece.Cylinder(f with { Origin = f.Point(0, 0, head) }, r, depth - head, true));
    }

    private static double Wider(double head, double r) => head > r
        ? head : throw new InvalidOperationException(FormattableString.Invariant($"Диаметр головки {2 * head} должен быть больше диаметра отверстия {2 * r}."));

    private static double Shallow(double head, double depth) => head < depth
        ? head : throw new InvalidOperationException(FormattableString.Invariant($"Глубина головки {head} должна быть меньше глубины отверстия {depth}."));
}
