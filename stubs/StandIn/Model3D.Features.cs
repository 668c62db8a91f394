// Stand-in КОМПАС: тела детали.
using System.Text.Json.Serialization;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Model3D
{
    [JsonIgnore]
    public List<Body> Bodies { get; } = [];
    public IReadOnlyList<(Body Body, Face Face)> Faces => [.. Bodies.SelectMany(b => b.Faces().Select(f => (b, f)))];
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
        foreach (Feature f in Features) (f.Model, f.Error) = (this, "");
    }
}
