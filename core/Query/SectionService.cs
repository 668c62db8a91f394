/*
 * Cuts one body, or every result body of the active part, with a base plane at the given offset.
 * It combines the cuts into one section: total area, area-weighted centroid and joint bounding
 * box. It adds central moments about the plane's U and V axes and the section moduli.
 */
using Kompas.Mcp.Core.Documents;
using Kompas.Mcp.Core.Modeling;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Query;

/// <summary>Сечение тела или суммы тел плоскостью; моменты — к общему центру.</summary>
public sealed class SectionService(KompasSession session)
{
    public Task<SectionResult> MeasureAsync(SectionRequest request) => session.RunAsync(app =>
    {
        IBody7[] bodies = ActiveModel.Part(app).ResultBodies;
        if (request.BodyIndex is { } i) bodies = [ModelGeometry.At(bodies, i, "Тела")];
        // XOY, XOZ, YOZ stand in the same order in both enums
        var cuts = bodies.Select(b => b.Section(ksObj3dTypeEnum.o3d_planeXOY + (int)request.Plane, request.Offset)).OfType<ISectionParam7>().ToList();
        var (u, v, n) = SectionText.Axes(request.Plane);
        if (cuts.Count == 0)
            throw new InvalidOperationException(FormattableString.Invariant(
                $"Плоскость {request.Plane} при {n} = {request.Offset} мм не пересекает {(request.BodyIndex is { } b ? $"тело [{b}]" : "тела модели")}."));
        // Axis letters become coordinate indices 0–2; for example, 'z' - 'x' = 2.
        int iu = u - 'x', iv = v - 'x';
        double area = cuts.Sum(c => c.Area);
        double[] centre = [.. Enumerable.Range(0, 3).Select(k => cuts.Sum(c => c.Area * c.Centre[k]) / area)];
        double[] lo = [.. Enumerable.Range(0, 3).Select(k => cuts.Min(c => c.Gabarit[k]))];
        double[] hi = [.. Enumerable.Range(0, 3).Select(k => cuts.Max(c => c.Gabarit[k + 3]))];
        // Each cut's own moment is shifted to the common centroid by its area times the squared
        // offset. Two cuts of 10 mm² with V centres 0 and 4, around a centroid at 2, each add 10 ×
        // 4 = 40 mm⁴ to IU.
        double inertiaU = cuts.Sum(c => c.Ju + c.Area * Math.Pow(c.Centre[iv] - centre[iv], 2));
        double inertiaV = cuts.Sum(c => c.Jv + c.Area * Math.Pow(c.Centre[iu] - centre[iu], 2));
        // the farthest fibre from the centroid along the other axis
        double Fibre(int k) => Math.Max(hi[k] - centre[k], centre[k] - lo[k]);
        return new SectionResult(request, area, (centre[0], centre[1], centre[2]),
            new BoundingBox { MinX = lo[0], MinY = lo[1], MinZ = lo[2], MaxX = hi[0], MaxY = hi[1], MaxZ = hi[2] },
            inertiaU, inertiaV, inertiaU / Fibre(iv), inertiaV / Fibre(iu));
    });
}
