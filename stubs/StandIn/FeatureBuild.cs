// Stand-in КОМПАС: создание, удаление и опоры узла дерева, не сам КОМПАС.
using System.Text.Json.Serialization;
using Kompas6Constants;

namespace Kompas.StandIn;

public abstract partial class Feature
{
    /// <summary>Деталь узла; ставится при создании и перед каждым построением.</summary>
    [JsonIgnore]
    public Model3D? Model { get; set; }

    /// <summary>Ошибка последнего построения; "" — построен.</summary>
    [JsonIgnore]
    public string Error { get; set; } = "";

    /// <summary>Опоры в сохраняемом виде; снаружи — <see cref="BaseObjects"/>.</summary>
    public List<FeatureRef> Refs { get; set; } = [];

    [JsonIgnore]
    public object[] BaseObjects
    {
        get => [.. Refs.Select(r => r.Object)];
        set => Refs = [.. value.Select(FeatureRef.Of)];
    }

    public ksDirectionTypeEnum Direction { get; set; }

    public ksEndTypeEnum EndType { get; set; }

    public ksBooleanTypeEnum BooleanType { get; set; }

    public bool Closed { get; set; }

    public bool Geometric { get; set; }

    /// <summary>Узлы, на которые опирается этот: с ними уходит и он.</summary>
    public virtual IEnumerable<Feature> Uses => Refs.Select(r => r.Node).OfType<Feature>();

    public bool Create()
    {
        Model3D model = Model!;
        bool rebuilt = model.Add(this);
        if (rebuilt && Error.Length == 0)
            return true;
        string error = rebuilt ? Error : "выражение параметра не вычисляется.";
        model.Features.Remove(this);
        model.Rebuild();
        Error = error;
        return false;
    }

    public bool Delete()
    {
        Model3D model = Model!;
        HashSet<Feature> gone = [this];
        // Зависимые стоят в дереве после опор: одного прохода по порядку хватает на всю цепочку.
        foreach (Feature f in model.Features.Where(f => f.Uses.Any(gone.Contains)))
            gone.Add(f);
        model.Features.RemoveAll(gone.Contains);
        model.Rebuild();
        return true;
    }
}
