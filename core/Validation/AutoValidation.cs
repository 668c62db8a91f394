/*
 * Compares a part build with the request. CaptureAsync takes a PartBuildState snapshot before an
 * operation. AnnotateAsync reads another snapshot afterwards and appends build errors, body count
 * and volume to the message. Given both the expectation and the earlier snapshot, it also adds a
 * verdict from comparing the two. Each expectation record has its own rule.
 */
using System.Globalization;
using Kompas.Mcp.Core.Modeling;
using Kompas.Mcp.Core.Query;
using KompasAPI7;

namespace Kompas.Mcp.Core.Validation;

/// <summary>Сверка построения с запросом: снимок до операции и строка итога.</summary>
public sealed class AutoValidation(KompasSession session)
{
    /// <summary>
    /// Tolerance in mm or mm³ for all volume and span comparisons.
    /// </summary>
    private const double Tol = 1e-6;

    public bool Enabled { get; set; } = true;

    // Вырез снимается и без сверки: по объёму выбирается сторона.
    public Task<PartBuildState?> CaptureAsync(BuildExpectation? expectation) =>
        expectation is null || (!Enabled && expectation is not VolumeRemoval) ? Task.FromResult<PartBuildState?>(null) : session.RunAsync(Read);

    public async Task<string> AnnotateAsync(string message, BuildExpectation? expectation = null, PartBuildState? before = null)
    {
        // Returns the message untouched when checking is off or no 3D document is active.
        if (!Enabled || await session.RunAsync(Read) is not { } now) return message;
        string check = now.Errors.Count == 0 ? "Проверка построения: ошибок нет" : $"⚠ Ошибки построения: {string.Join("; ", now.Errors)}";
        // A verdict needs both the expectation and the earlier snapshot.
        string? verdict = expectation is null || before is null ? null : Verdict(expectation, before, now);
        return $"{message}\n{check}; тел: {now.Bodies}, объём {F(now.Volume)} мм³." + (verdict is null ? "" : $"\n⚠ Сверка с запросом: {verdict}");
    }

    private static PartBuildState? Read(IApplication app)
    {
        if (app.ActiveDocument is not IKompasDocument3D doc) return null;
        IBody7[] bodies = doc.TopPart.ResultBodies;
        // Volume is the sum over result bodies, and the box is null with no bodies; each feature
        // with a non-empty error becomes «name» — error, without trailing dots.
        return new(bodies.Sum(b => b.Volume), bodies.Length, bodies.Length == 0 ? null : ModelGeometry.Box(bodies), [.. doc.TopPart.Features.Where(f => f.Error.Length > 0).Select(f => $"«{f.Name}» — {f.Error.TrimEnd('.')}")]);
    }

    /// <summary>
    /// VolumeRemoval fires when volume fell by no more than Tol, e.g. 1000 → 1000 mm³; null from
    /// any arm means no complaint.
    /// </summary>
    private static string? Verdict(BuildExpectation expectation, PartBuildState was, PartBuildState now) => expectation switch
    {
        VolumeRemoval when now.Volume > was.Volume - Tol =>
            $"вырез не убрал материала (объём {F(was.Volume)} → {F(now.Volume)} мм³): эскиз вне тела или сторона не та.",
        GeometryUnchanged g when now.Bodies != was.Bodies || Math.Abs(now.Volume - was.Volume) > Tol =>
            $"{g.What} не должна менять геометрию, а изменила: тел {was.Bodies} → {now.Bodies}, объём {F(was.Volume)} → {F(now.Volume)} мм³.",
        AxialExtrusion a => Axial(a, was.Box, now.Box, now.Volume > was.Volume + Tol),
        SectionCoverage s => Coverage(s, was.Box, now.Box),
        _ => null,
    };

    // Бобышка внутри габарита (на грани, новым телом) его не растит, но объём прибавляет: это рост как просили.
    private static string? Axial(AxialExtrusion a, BoundingBox? was, BoundingBox? now, bool added)
    {
        string dir = (a.TowardPositive ? "+" : "−") + a.Axis, depth = a.Depth is { } d ? $" на {F(d)} мм" : "";
        if (now is null) return $"тела нет, а ожидался рост в {dir}{depth}.";
        (double lo, double hi) = now.Span(a.Axis);
        // A first body has no earlier span, so only its full span is checked against Depth: Depth
        // 20 with span 0…15 reports 15 against 20.
        if (was is null)
            return a.Depth is { } full && Math.Abs(hi - lo - full) > Tol ? $"габарит по {a.Axis} — {F(hi - lo)} мм, а запрошено {F(full)} мм." : null;
        (double wasLo, double wasHi) = was.Span(a.Axis);
        // Назад — лишь за плоскость эскиза: бобышка с плоскости вне тела растит габарит и до неё.
        (double atLo, double atHi) = a.Sketch?.Span(a.Axis) ?? (wasLo, wasHi);
        // Example toward +Z, old box 0…10, sketch at 0: new span 0…15 gives grow 5 and is
        // accepted; new span −5…10 gives grow 0 and back 5, reported as backward growth.
        double grow = a.TowardPositive ? hi - wasHi : wasLo - lo, back = a.TowardPositive ? Math.Min(wasLo, atLo) - lo : hi - Math.Max(wasHi, atHi);
        // Without growth or backward growth, added volume still counts as success, covering a boss
        // inside the old box.
        return grow > Tol ? null : back > Tol
            ? $"тело выросло в обратную сторону на {F(back)} мм, а ожидался рост в {dir}{depth}: проверьте forward."
            : added ? null : $"габарит по {dir} не вырос (ожидался рост{depth}): выдавливание ушло в материал тела.";
    }

    private static string? Coverage(SectionCoverage s, BoundingBox? was, BoundingBox? now)
    {
        if (now is null) return "тела по сечениям нет.";
        // The body must stay within the union of the old box and the section envelope; with no
        // earlier body only the envelope counts.
        BoundingBox env = s.Envelope, allowed = was is null ? env : BoundingBox.Of([.. was.Corners, .. env.Corners])!;
        foreach (CoordinateAxis axis in Enum.GetValues<CoordinateAxis>())
        {
            var ((lo, hi), (min, max)) = (now.Span(axis), allowed.Span(axis));
            if (lo < min - Tol || hi > max + Tol) return $"тело по {axis} ({F(lo)}…{F(hi)} мм) вышло за огибающую сечений ({F(min)}…{F(max)} мм).";
        }
        var ((from, to), (first, last)) = (now.Span(s.Height), env.Span(s.Height));
        // Unless Closed, the body must also reach both end sections along Height: envelope 0…50
        // with body 0…40 is reported.
        return !s.Closed && (from > first + Tol || to < last - Tol)
            ? $"тело по {s.Height} ({F(from)}…{F(to)} мм) не дотянулось до крайних сечений ({F(first)}…{F(last)} мм)." : null;
    }

    /// <summary>
    /// Rounds to 3 decimals, and adding 0.0 turns −0 into 0; invariant culture keeps the dot as
    /// separator.
    /// </summary>
    private static string F(double v) => (Math.Round(v, 3) + 0.0).ToString(CultureInfo.InvariantCulture);
}
