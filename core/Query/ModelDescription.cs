using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Query;

/// <summary>Прочитанные разделы модели или компонента сборки; непрочитанные — null.</summary>
public sealed record ModelDescription
{
    public required string Name { get; init; }
    public bool IsAssembly { get; init; }
    public bool NeedsRebuild { get; init; }
    public BoundingBox? Box { get; init; }
    public MassInfo? Mass { get; init; }
    public IReadOnlyList<BodyPassport>? Bodies { get; init; }

    /// <summary>Число граней и рёбер по типам.</summary>
    public IReadOnlyDictionary<string, int>? FaceTypes { get; init; }
    public IReadOnlyDictionary<string, int>? EdgeTypes { get; init; }
    public IReadOnlyList<TreeNode>? Tree { get; init; }
    public IReadOnlyList<Parameter>? Variables { get; init; }
    public IReadOnlyList<TreeNode>? Errors { get; init; }
    public IReadOnlyList<ComponentEntry>? Components { get; init; }
    public IReadOnlyList<MateEntry>? Mates { get; init; }
    public IReadOnlyList<EmbodimentEntry>? Embodiments { get; init; }

    /// <summary>Объём, мм³, масса, г, площадь, мм², центр масс, мм, плотность, г/см³.</summary>
    public sealed record MassInfo(double Volume, double Mass, double Area, (double X, double Y, double Z) Centre, double Density);

    public sealed record BodyPassport(int Index, string Name, double Volume, BoundingBox Box);

    public sealed record TreeNode(int Index, string Name, bool Excluded, string Error, IReadOnlyList<Parameter> Parameters);

    /// <summary>Параметр узла (Note — подпись) или переменная модели (Note — комментарий).</summary>
    public sealed record Parameter(string Name, string Note, string Expression, double Value);

    /// <summary>Компонент: начало его системы в сборке, мм, и углы поворота вокруг X, Y, Z, град.</summary>
    public sealed record ComponentEntry(int Index, string Name, (double X, double Y, double Z) Origin, double Rx, double Ry, double Rz);

    public sealed record MateEntry(int Index, string Type, string Objects);

    /// <summary>Исполнение: обозначение, габарит, масса, г; Current — текущее.</summary>
    public sealed record EmbodimentEntry(int Index, string Marking, BoundingBox? Box, double? Mass, bool Current);
}
