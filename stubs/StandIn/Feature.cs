// Stand-in КОМПАС: узел дерева построения.
using KompasAPI7;

namespace Kompas.StandIn;

public abstract partial class Feature : IFeature7
{
    public string Name { get; set; } = "";
    public bool Excluded { get; set; }
    public List<Variable> Parameters { get; set; } = [];
    IVariable7[] IFeature7.Variables => [.. Parameters];

    public Feature Param(string parameterNote, string expression)
    {
        Parameters.Add(new() { ParameterNote = parameterNote, Expression = expression });
        return this;
    }

    public double Value(string parameterNote) => Parameters.First(p => p.ParameterNote == parameterNote).Value;

    public virtual void Build(Model3D model) { }
}
