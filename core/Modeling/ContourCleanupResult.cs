/*
 * Carries the cleaned entities, the threshold and the original count; Describe reports how many
 * were removed.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Итог чистки контура.</summary>
public sealed record ContourCleanupResult(IReadOnlyList<SketchEntity> Entities, double MinSegment, int Before)
{
    public string Describe() => FormattableString.Invariant(
        $"Чистка контура (minSegment={MinSegment} мм): выброшено примитивов {Before - Entities.Count} из {Before}.");
}
