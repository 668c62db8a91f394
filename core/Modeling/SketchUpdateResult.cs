namespace Kompas.Mcp.Core.Modeling;

/// <summary>Итог правки эскиза.</summary>
public sealed record SketchUpdateResult(
    int Removed, int Added, IReadOnlyList<(string Name, double? Reached)> Dimensions, SketchConstraintState? ConstraintsState, IReadOnlyList<string> Notes);
