/*
 * Builds holes without a sketch, one feature per centre point, in four shapes that differ only in
 * feature type and extra sizes. Every public method hands its sizes to Series. Series checks the
 * depth, assembles the full size list once, then calls the modeler's BuildAsync for each centre in
 * turn. Only the first hole writes to the link report. A failure after at least one success is
 * rethrown with the handles already built, and those holes stay in the model.
 */
using Kompas6Constants;
using static Kompas6Constants.ksObj3dTypeEnum;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Отверстия без эскиза: по одному на центр.</summary>
public sealed class HoleService(PartModeler modeler)
{
    public Task<IReadOnlyList<string>> HoleAsync(
        IReadOnlyList<Point3d> centers, ParameterInput diameter, ParameterInput depth, bool throughAll, string? name,
        FeatureLinkReport report) =>
        Series(o3d_hole, centers, diameter, depth, throughAll, name, report);

    public Task<IReadOnlyList<string>> CounterboreHoleAsync(
        IReadOnlyList<Point3d> centers, ParameterInput diameter, ParameterInput depth, bool throughAll,
        ParameterInput spotfaceDiameter, ParameterInput spotfaceDepth, string? name, FeatureLinkReport report) =>
        Series(o3d_holeCounterbore, centers, diameter, depth, throughAll, name, report,
            ("Диаметр цековки", spotfaceDiameter), ("Глубина цековки", spotfaceDepth));

    public Task<IReadOnlyList<string>> CountersinkHoleAsync(
        IReadOnlyList<Point3d> centers, ParameterInput diameter, ParameterInput depth, bool throughAll,
        ParameterInput sinkDiameter, ParameterInput sinkAngle, string? name, FeatureLinkReport report) =>
        Series(o3d_holeCountersink, centers, diameter, depth, throughAll, name, report,
            ("Диаметр зенковки", sinkDiameter), ("Угол зенковки", sinkAngle));

    public Task<IReadOnlyList<string>> ConicHoleAsync(
        IReadOnlyList<Point3d> centers, ParameterInput diameter, ParameterInput depth, bool throughAll,
        ParameterInput conicAngle, string? name, FeatureLinkReport report) =>
        Series(o3d_holeConic, centers, diameter, depth, throughAll, name, report, ("Угол конуса", conicAngle));

    private async Task<IReadOnlyList<string>> Series(
        ksObj3dTypeEnum type, IReadOnlyList<Point3d> centers, ParameterInput diameter, ParameterInput depth, bool throughAll,
        string? name, FeatureLinkReport report, params (string Note, ParameterInput Input)[] sizes)
    {
        // A depth is demanded only for blind holes given as a number; an expression depth is
        // checked later, when Size assigns it.
        if (!throughAll && !depth.IsExpression && depth.Value <= 0)
            throw new ArgumentException("Не задана глубина отверстия: передайте depth (> 0) или throughAll=true.");
        (string, ParameterInput)[] all = [("Диаметр", diameter), .. sizes, .. throughAll ? [] : new[] { ("Глубина", depth) }];
        List<string> ids = [];
        for (int i = 0; i < centers.Count; i++)
        {
            Point3d c = centers[i];
            try
            {
                // With three centres and name "M6", the holes become "M6 (1)", "M6 (2)" and "M6
                // (3)"; a single centre or an empty name keeps the name as given. The report goes
                // only to the first hole, so link notes are not repeated.
                ids.Add(await modeler.BuildAsync(type, centers.Count > 1 && name is { Length: > 0 } ? $"{name} ({i + 1})" : name,
                    i == 0 ? report : null, (_, f) => (f.BaseObjects, f.EndType) =
                        ([new[] { c.X, c.Y, c.Z }], throughAll ? ksEndTypeEnum.etThroughAll : ksEndTypeEnum.etBlind), all));
            }
            catch (InvalidOperationException e) when (ids.Count > 0)
            {
                // Because of the ids.Count > 0 filter, a failure on the first hole propagates
                // unchanged.
                throw new InvalidOperationException(
                    $"Отверстие {i + 1} из {centers.Count} в точке {c} не построено: {e.Message} Построенные остаются: {string.Join(", ", ids)}.", e);
            }
        }
        return ids;
    }
}
