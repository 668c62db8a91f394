// Stand-in КОМПАС: массивы.
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.StandIn;

public sealed partial class FeaturePattern : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        Vec3 dir = DatumDir(Refs.LastOrDefault()?.Datum);
        List<(Body Body, Piece Piece)> source = Kind == o3d_mirrorAllOperation
            ? [.. model.Bodies.SelectMany(b => b.Pieces.Select(p => (b, p)))]
            : [.. Refs.Select(r => r.Node).OfType<FeatureOperation>().SelectMany(f => f.Made)];
        if (source.Count == 0) throw Fail($"Копировать нечего: у операций-источников нет построенных кусков.");
        List<Frame> moves = [];
        if (Kind is o3d_mirrorOperation or o3d_mirrorAllOperation) moves.Add(Frame.Mirror(default, dir));
        else
        {
            double count = Value("Количество"), step = Value("Шаг");
            if (count < 2 || Math.Abs(count - Math.Round(count)) > 1e-9 || step == 0)
                throw Fail($"Нужно целое «Количество» ≥ 2 и ненулевой «Шаг»: заданы {count} и {step}.");
            for (int k = 1; k < Math.Round(count); k++)
                moves.Add(Kind == o3d_meshCopy ? Frame.World with { Origin = dir * (k * step) } : Frame.Rotation(default, dir, (Forward ? 1 : -1) * k * step * Math.PI / 180));
        }
        foreach (Frame move in moves) source.ForEach(x => Put(x.Body, x.Piece with { Frame = x.Piece.Frame.In(move) }));
    }
}
