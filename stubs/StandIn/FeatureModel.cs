// Stand-in КОМПАС: тела детали и создание операций, не сам КОМПАС.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Model3D
{
    /// <summary>Тела после построения; их заполняют операции по порядку дерева.</summary>
    public List<Body> Bodies { get; } = [];

    /// <summary>Грани деталей в общей нумерации (list_faces): тела по порядку, в теле — его грани по порядку.</summary>
    public IReadOnlyList<(Body Body, Face Face)> Faces => [.. Bodies.SelectMany(b => b.Faces().Select(f => (b, f)))];

    /// <summary>Рёбра в общей нумерации (list_edges), как <see cref="Faces"/>.</summary>
    public IReadOnlyList<(Body Body, Edge Edge)> Edges => [.. Bodies.SelectMany(b => b.Edges().Select(e => (b, e)))];

    IBody7[] IPart7.ResultBodies => [.. Bodies.Where(b => b.Pieces.Any(p => !p.Cut))];

    public IFeature7 NewFeature(ksObj3dTypeEnum type)
    {
        Feature feature = SketchKinds.New(type) ?? FeatureOperation.New(type);
        feature.Model = this;
        feature.Parameters.ForEach(p => p.Model = this);
        return feature;
    }

    partial void BeforeBuild()
    {
        Bodies.Clear();
        foreach (Feature f in Features)
            (f.Model, f.Error) = (this, "");
    }
}
