// Stand-in КОМПАС: узел дерева.
using System.Text.Json.Serialization;
using Kompas6Constants;

namespace Kompas.StandIn;

public abstract partial class Feature
{
    [JsonIgnore]
    public Model3D? Model { get; set; }
    [JsonIgnore]
    public string Error { get; set; } = "";
    public List<FeatureRef> Refs { get; set; } = [];
    [JsonIgnore]
    public object[] BaseObjects { get => [.. Refs.Select(r => r.Object)]; set => Refs = [.. value.Select(FeatureRef.Of)]; }
    public ksDirectionTypeEnum Direction { get; set; }
    public ksEndTypeEnum EndType { get; set; }
    public ksBooleanTypeEnum BooleanType { get; set; }
    public bool Closed { get; set; }
    public bool Geometric { get; set; }

    public bool Create()
    {
        if (Model!.Add(this) && Error.Length == 0) return true;
        string error = Error.Length > 0 ? Error : "выражение параметра не вычисляется.";
        Model.Features.Remove(this);
        Model.Rebuild();
        Error = error;
        return false;
    }

    public bool Delete()
    {
        HashSet<Feature> gone = [this];
        foreach (Feature f in Model!.Features.Where(f => f.Refs.Any(r => r.Node is { } n && gone.Contains(n)))) gone.Add(f);
        Model.Features.RemoveAll(gone.Contains);
        return Model.Rebuild() || true;
    }
}
