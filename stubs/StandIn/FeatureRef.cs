// Stand-in КОМПАС: опора операции.
using Kompas6Constants;

namespace Kompas.StandIn;

public sealed record FeatureRef
{
    public Feature? Node { get; init; }
    public int? Index { get; init; }
    public double[]? Point { get; init; }
    public ksObj3dTypeEnum? Datum { get; init; }
    public object Object => Node ?? (object?)Index ?? (object?)Point ?? Datum!;

    public static FeatureRef Of(object o) => o switch
    {
        Feature f => new() { Node = f },
        int i => new() { Index = i },
        double[] p => new() { Point = p },
        ksObj3dTypeEnum d => new() { Datum = d },
        _ => throw new ArgumentException($"Опора операции не распознана: {o}."),
    };
}
