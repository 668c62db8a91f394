// Stand-in КОМПАС: узел дерева построения в памяти, не сам КОМПАС.
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Узел дерева: имя, исключение из расчёта, параметры-выражения и построение своих тел.</summary>
public abstract partial class Feature : IFeature7
{
    public string Name { get; set; } = "";

    public bool Excluded { get; set; }

    /// <summary>Параметры по порядку; имена v… раздаёт <see cref="Model3D.Add"/>.</summary>
    public List<Variable> Parameters { get; set; } = [];

    IVariable7[] IFeature7.Variables => [.. Parameters];

    /// <summary>Добавить параметр с выражением («20», «width*2»).</summary>
    public Feature Param(string parameterNote, string expression)
    {
        Parameters.Add(new() { ParameterNote = parameterNote, Expression = expression });
        return this;
    }

    /// <summary>Значение параметра по подписи после пересчёта.</summary>
    public double Value(string parameterNote) => Parameters.First(p => p.ParameterNote == parameterNote).Value;

    /// <summary>Построить свои тела; зовётся из <see cref="Model3D.Rebuild"/> по порядку дерева, кроме исключённых.</summary>
    public virtual void Build(Model3D model)
    {
    }
}
