using System.Globalization;
using Kompas.Mcp.Core.Modeling;
using KompasAPI7;

namespace Kompas.Mcp.Core.Validation;

/// <summary>
/// Сверка построения с запросом: снимок детали до операции и строка итога, дописываемая к ответу инструмента.
/// Один флаг на весь сервер.
/// </summary>
public sealed class AutoValidation(KompasSession session)
{
    private const double Tol = 1e-6;

    /// <summary>Дописывать ли итог проверки к ответам операций.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Состояние детали до операции; <c>null</c> — сверять не с чем (нет ожидания, нет модели). Выбор стороны выреза
    /// опирается на объём, поэтому для выреза снимок снимается и при выключенной авто-валидации.
    /// </summary>
    public Task<PartBuildState?> CaptureAsync(BuildExpectation? expectation) =>
        expectation is null || (!Enabled && expectation is not VolumeRemoval)
            ? Task.FromResult<PartBuildState?>(null)
            : session.RunAsync(Read);

    /// <summary>Ответ инструмента с итогом проверки построения и сверкой с ожиданием.</summary>
    public async Task<string> AnnotateAsync(string message, BuildExpectation? expectation = null, PartBuildState? before = null)
    {
        if (!Enabled || await session.RunAsync(Read) is not { } now)
            return message;
        string check = now.Errors.Count == 0
            ? "Проверка построения: ошибок нет"
            : $"⚠ Ошибки построения: {string.Join("; ", now.Errors)}";
        string? verdict = expectation is null || before is null ? null : Verdict(expectation, before, now);
        return $"{message}\n{check}; тел: {now.Bodies}, объём {F(now.Volume)} мм³."
            + (verdict is null ? "" : $"\n⚠ Сверка с запросом: {verdict}");
    }

    private static PartBuildState? Read(IApplication app)
    {
        if (app.ActiveDocument is not IKompasDocument3D doc)
            return null;
        IPart7 part = doc.TopPart;
        IBody7[] bodies = part.ResultBodies;
        BoundingBox? box = null;
        foreach (IBody7 body in bodies)
        {
            body.GetGabarit(out double x1, out double y1, out double z1, out double x2, out double y2, out double z2);
            BoundingBox b = new() { MinX = x1, MinY = y1, MinZ = z1, MaxX = x2, MaxY = y2, MaxZ = z2 };
            box = box is null ? b : Union(box, b);
        }
        return new(bodies.Sum(b => b.Volume), bodies.Length, box,
            [.. part.Features.Where(f => f.Error.Length > 0).Select(f => $"«{f.Name}» — {f.Error.TrimEnd('.')}")]);
    }

    /// <summary>Чем результат противоречит ожиданию; <c>null</c> — не противоречит.</summary>
    private static string? Verdict(BuildExpectation expectation, PartBuildState was, PartBuildState now) => expectation switch
    {
        VolumeRemoval when now.Volume > was.Volume - Tol =>
            $"вырез не убрал материала (объём {F(was.Volume)} → {F(now.Volume)} мм³): эскиз вне тела или сторона не та.",
        GeometryUnchanged g when now.Bodies != was.Bodies || Math.Abs(now.Volume - was.Volume) > Tol =>
            $"{g.What} не должна менять геометрию, а изменила: тел {was.Bodies} → {now.Bodies}, объём {F(was.Volume)} → {F(now.Volume)} мм³.",
        AxialExtrusion a => Axial(a, was.Box, now.Box),
        SectionCoverage s => Coverage(s, was.Box, now.Box),
        _ => null,
    };

    private static string? Axial(AxialExtrusion a, BoundingBox? was, BoundingBox? now)
    {
        string dir = (a.TowardPositive ? "+" : "−") + a.Axis;
        string depth = a.Depth is { } d ? $" на {F(d)} мм" : "";
        if (now is null)
            return $"тела нет, а ожидался рост в {dir}{depth}.";
        (double lo, double hi) = Span(now, a.Axis);
        if (was is null)
            return a.Depth is { } full && Math.Abs(hi - lo - full) > Tol
                ? $"габарит по {a.Axis} — {F(hi - lo)} мм, а запрошено {F(full)} мм." : null;
        (double wasLo, double wasHi) = Span(was, a.Axis);
        double grow = a.TowardPositive ? hi - wasHi : wasLo - lo, back = a.TowardPositive ? wasLo - lo : hi - wasHi;
        if (grow > Tol)
            return null;
        return back > Tol
            ? $"тело выросло в обратную сторону на {F(back)} мм, а ожидался рост в {dir}{depth}: проверьте forward."
            : $"габарит по {dir} не вырос (ожидался рост{depth}): выдавливание ушло в материал тела.";
    }

    private static string? Coverage(SectionCoverage s, BoundingBox? was, BoundingBox? now)
    {
        if (now is null)
            return "тела по сечениям нет.";
        BoundingBox env = s.Envelope, allowed = was is null ? env : Union(was, env);
        foreach (CoordinateAxis axis in Enum.GetValues<CoordinateAxis>())
        {
            (double lo, double hi) = Span(now, axis);
            (double min, double max) = Span(allowed, axis);
            if (lo < min - Tol || hi > max + Tol)
                return $"тело по {axis} ({F(lo)}…{F(hi)} мм) вышло за огибающую сечений ({F(min)}…{F(max)} мм).";
        }
        (double from, double to) = Span(now, s.Height);
        (double first, double last) = Span(env, s.Height);
        return !s.Closed && (from > first + Tol || to < last - Tol)
            ? $"тело по {s.Height} ({F(from)}…{F(to)} мм) не дотянулось до крайних сечений ({F(first)}…{F(last)} мм)."
            : null;
    }

    private static (double Min, double Max) Span(BoundingBox b, CoordinateAxis axis) => axis switch
    {
        CoordinateAxis.X => (b.MinX, b.MaxX),
        CoordinateAxis.Y => (b.MinY, b.MaxY),
        _ => (b.MinZ, b.MaxZ),
    };

    private static BoundingBox Union(BoundingBox a, BoundingBox b) => new()
    {
        MinX = Math.Min(a.MinX, b.MinX), MinY = Math.Min(a.MinY, b.MinY), MinZ = Math.Min(a.MinZ, b.MinZ),
        MaxX = Math.Max(a.MaxX, b.MaxX), MaxY = Math.Max(a.MaxY, b.MaxY), MaxZ = Math.Max(a.MaxZ, b.MaxZ),
    };

    private static string F(double v) => (Math.Round(v, 3) + 0.0).ToString(CultureInfo.InvariantCulture);
}
