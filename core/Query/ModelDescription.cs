/*
 * Holds what describe_model read. Each optional section stays null when it was not requested or
 * does not apply, and InspectionText.Render prints only the non-null ones. The nested records hold
 * the rows of each section.
 */
using Kompas.Mcp.Core.Modeling;
using static Kompas.Mcp.Core.Query.ModelDescription;

namespace Kompas.Mcp.Core.Query;

/// <summary>Прочитанные разделы модели или компонента (прочие — null).</summary>
public sealed record ModelDescription(string Name, bool IsAssembly = false, bool NeedsRebuild = false, BoundingBox? Box = null,
    MassInfo? Mass = null, BodyPassport[]? Bodies = null,
    Dictionary<string, int>? FaceTypes = null, Dictionary<string, int>? EdgeTypes = null,
    TreeNode[]? Tree = null, Parameter[]? Variables = null, TreeNode[]? Errors = null,
    ComponentEntry[]? Components = null, MateEntry[]? Mates = null, EmbodimentEntry[]? Embodiments = null)
{
    /// <summary>Объём, мм³, масса, г, площадь, мм², центр масс, мм, плотность, г/см³.</summary>
    public sealed record MassInfo(double Volume, double Mass, double Area, (double X, double Y, double Z) Centre, double Density);
    public sealed record BodyPassport(int Index, string Name, double Volume, BoundingBox Box);
    /// <summary>
    /// Error is an empty string for a node without an error. Render and the Errors section test its
    /// length.
    /// </summary>
    public sealed record TreeNode(int Index, string Name, bool Excluded, string Error, Parameter[] Parameters);
    /// <summary>
    /// Serves both feature parameters and model variables. Value is the evaluated number and
    /// Expression the text it came from.
    /// </summary>
    public sealed record Parameter(string Name, string Note, string Expression, double Value);
    public sealed record ComponentEntry(int Index, string Name, (double X, double Y, double Z) Origin, double Rx, double Ry, double Rz);
    public sealed record MateEntry(int Index, string Type, string Objects);
    public sealed record EmbodimentEntry(int Index, string Marking, BoundingBox? Box, double? Mass, bool Current);
}
