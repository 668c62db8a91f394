// Stand-in КОМПАС: объект двумерного содержимого (эскиза, фрагмента) в памяти, не сам КОМПАС.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Объект эскиза или фрагмента в координатах содержимого, мм и градусы.</summary>
public abstract partial class SketchObject : IDrawingObject
{
    /// <summary>Зафиксирован: решатель его не двигает.</summary>
    public bool Fixed { get; set; }

    /// <summary>Содержимое, где объект лежит; ставит <see cref="SketchCanvas"/>.</summary>
    internal SketchCanvas? Owner { get; set; }

    public abstract DrawingObjectTypeEnum DrawingObjectType { get; }

    public bool GetGabarit(out double x1, out double y1, out double x2, out double y2)
    {
        var points = Outline().ToList();
        (x1, y1, x2, y2) = points.Count == 0 ? (0, 0, 0, 0)
            : (points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X), points.Max(p => p.Y));
        return points.Count > 0;
    }

    public void Delete() => Owner?.Remove(this);

    /// <summary>Точки очертания: по ним габарит (дуги — с шагом в 5°).</summary>
    internal abstract IEnumerable<Vec3> Outline();

    /// <summary>Копия на месте вставки; null — объект не переносится (размер).</summary>
    internal abstract SketchObject? Moved(FragmentPlacement at);

    internal static IEnumerable<Vec3> ArcPoints(double xc, double yc, double r, double a1, double sweep)
    {
        int n = Math.Max(2, (int)Math.Ceiling(sweep / 5));
        return Enumerable.Range(0, n + 1).Select(i => new Vec3(
            xc + r * Math.Cos((a1 + sweep * i / n) * Math.PI / 180), yc + r * Math.Sin((a1 + sweep * i / n) * Math.PI / 180), 0));
    }
}
