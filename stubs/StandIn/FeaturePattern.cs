// Stand-in КОМПАС: массивы и зеркальные копии, не сам КОМПАС.
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.StandIn;

/// <summary>
/// Копии кусков операций-источников: вдоль базовой оси с шагом «Шаг», мм, или вокруг неё с шагом, градусы
/// («Количество» — всего, с исходным); зеркало относительно базовой плоскости; зеркало всех тел.
/// </summary>
public sealed partial class FeaturePattern : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        Vec3 dir = DatumDir(Refs.LastOrDefault()?.Datum);
        List<(Body Body, Piece Piece)> source = Kind == o3d_mirrorAllOperation
            ? [.. model.Bodies.SelectMany(b => b.Pieces.Select(p => (b, p)))]
            : [.. Refs.Select(r => r.Node).OfType<FeatureOperation>().SelectMany(f => f.Made)];
        if (source.Count == 0)
            throw new InvalidOperationException("Копировать нечего: у операций-источников нет построенных кусков.");
        List<Frame> moves = [];
        if (Kind is o3d_mirrorOperation or o3d_mirrorAllOperation)
            moves.Add(Frame.Mirror(default, dir));
        else
        {
            double count = Value("Количество"), step = Value("Шаг");
            if (count < 2 || Math.Abs(count - Math.Round(count)) > 1e-9 || step == 0)
                throw new InvalidOperationException(FormattableString.Invariant($"Нужно целое «Количество» ≥ 2 и ненулевой «Шаг»: заданы {count} и {step}."));
            for (int k = 1; k < Math.Round(count); k++)
            {
                moves.Add(Kind == o3d_meshCopy
                    ? Frame.World with { Origin = dir * (k * step) }
                    : Frame.Rotation(default, dir, (Forward ? 1 : -1) * k * step * Math.PI / 180));
            }
        }
        foreach (Frame move in moves)
            source.ForEach(x => Put(x.Body, x.Piece with { Frame = x.Piece.Frame.In(move) }));
    }
}
