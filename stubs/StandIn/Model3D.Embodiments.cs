// Stand-in КОМПАС (не КОМПАС): таблица исполнений детали.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Model3D : IEmbodimentsManager
{
    public List<Embodiment> Embodiments { get; set; } = [new()];
    public int CurrentEmbodimentIndex { get; set; }
    public int EmbodimentCount => Embodiments.Count;

    public IEmbodiment GetEmbodiment(int index)
    {
        Embodiments[index].Model = this;
        return Embodiments[index];
    }

    public bool SetCurrentEmbodiment(int index) => index >= 0 && index < Embodiments.Count && Keep() && Load(index);

    public bool AddEmbodiment(int parent, ksEmbodimentTypeEnum kind, bool depended, string number, string additionalNumber)
    {
        Keep();
        Embodiments.Add(new() { Number = number, AdditionalNumber = additionalNumber, Kind = kind, Parent = parent, Depended = depended, Values = new(Embodiments[parent].Values) });
        return Load(Embodiments.Count - 1);
    }

    public bool DeleteEmbodiment(int index)
    {
        if (index <= 0 || index >= Embodiments.Count)
            return false;
        int parent = Embodiments[index].Parent, current = CurrentEmbodimentIndex;
        foreach (var e in Embodiments)
            e.Parent = e.Parent == index ? parent : e.Parent > index ? e.Parent - 1 : e.Parent;
        Embodiments.RemoveAt(index);
        CurrentEmbodimentIndex = current - (current > index ? 1 : 0);
        return current != index || Load(parent - (parent > index ? 1 : 0));
    }

    private bool Load(int index)
    {
        CurrentEmbodimentIndex = index;
        foreach (var v in All)
            if (Embodiments[index].Values.TryGetValue(v.Name, out var e))
                v.Expression = e;
        return Rebuild();
    }

    // The current one takes the present expressions; dependents take the changes they did not override.
    private bool Keep()
    {
        var now = All.ToDictionary(v => v.Name, v => v.Expression);
        var old = Embodiments[CurrentEmbodimentIndex].Values;
        Embodiments[CurrentEmbodimentIndex].Values = now;
        foreach (var child in Embodiments.Where(e => e.Depended && e.Parent == CurrentEmbodimentIndex))
            foreach (var (k, v) in now)
                if (!child.Values.TryGetValue(k, out var c) || old.TryGetValue(k, out var o) && c == o)
                    child.Values[k] = v;
        return true;
    }
}
