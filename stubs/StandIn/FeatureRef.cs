// Stand-in КОМПАС: опора операции в сохраняемом виде, не сам КОМПАС.
using Kompas6Constants;

namespace Kompas.StandIn;

/// <summary>Опора операции: узел дерева, номер грани или ребра, точка или направление, базовая плоскость или ось.</summary>
public sealed record FeatureRef(Feature? Node = null, int? Index = null, double[]? Point = null, ksObj3dTypeEnum? Datum = null)
{
    /// <summary>Объект, каким его передал вызывающий.</summary>
    public object Object => (object?)Node ?? (object?)Index ?? (object?)Point ?? Datum!;

    public static FeatureRef Of(object o) => o switch
    {
        Feature f => new(f),
        int i => new(Index: i),
        double[] p => new(Point: p),
        ksObj3dTypeEnum d => new(Datum: d),
        _ => throw new ArgumentException($"Опора операции не распознана: {o}."),
    };
}
