// Stand-in КОМПАС: деталь или сборка.
using System.Runtime.InteropServices;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Model3D : IPart7
{
    public string Name { get; set; } = "";
    public string Marking { get; set; } = "";
    public string Material { get; set; } = "Сталь";
    public double Density { get; set; } = 7.86;
    public List<Variable> Variables { get; set; } = [];
    public List<Feature> Features { get; set; } = [];
    public int LastParameter { get; set; }
    IVariable7[] IPart7.Variables => [.. Variables];
    IFeature7[] IPart7.Features => [.. Features];

    public void SetMaterial(string material, double density) => (Material, Density) = (material, density);

    public IVariable7 AddVariable(string name, double value, string note)
    {
        if (Find(name) is not null)
            throw new COMException($"Имя «{name}» уже занято.");
        Variables.Add(new() { Name = name, Expression = FormattableString.Invariant($"{value}"), Value = value, Note = note, Model = this });
        return Variables[^1];
    }

    public bool RebuildModel() => Rebuild();

    public bool Add(Feature feature)
    {
        foreach (var p in feature.Parameters.Where(p => p.Name.Length == 0))
            p.Name = $"v{++LastParameter}";
        Features.Add(feature);
        return Rebuild();
    }

    public double Evaluate(string expression) => Expressions.Evaluate(expression, n => (Find(n) ?? throw Missing(n)).Value);

    public bool Rebuild()
    {
        var all = All.ToList();
        Dictionary<Variable, double> values = [];
        HashSet<Variable> busy = [];
        double Value(Variable v) => values.TryGetValue(v, out var known) ? known
            : busy.Add(v) ? values[v] = Expressions.Evaluate(v.Expression, n => Value(all.Find(x => x.Name == n) ?? throw Missing(n)))
            : throw new FormatException($"«{v.Name}» зависит сама от себя.");
        all.ForEach(v => v.Model = this);
        try { all.ForEach(v => Value(v)); }
        catch (FormatException) { return false; }
        all.ForEach(v => v.Value = values[v]);
        BeforeBuild();
        foreach (var f in Features.Where(f => !f.Excluded))
            f.Build(this);
        return true;
    }

    partial void BeforeBuild();

    private IEnumerable<Variable> All => Variables.Concat(Features.SelectMany(f => f.Parameters));

    private Variable? Find(string name) => All.FirstOrDefault(v => v.Name == name);

    private static FormatException Missing(string name) => new($"Нет переменной «{name}».");
}
