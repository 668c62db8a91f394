// Stand-in КОМПАС: операция по сечениям, не сам КОМПАС.
namespace Kompas.StandIn;

/// <summary>
/// Тело по сечениям на параллельных плоскостях. Между двумя окружностями на одной оси — усечённый конус; иначе
/// ближайший простой кусок — призма большего сечения до плоскости соседнего. Closed — замыкает последнее с первым.
/// </summary>
public sealed partial class FeatureLoft : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        List<(Sketch Sketch, Contour Contour)> sections = [.. Refs.Select((_, i) => SketchAt(i)).Select(s =>
            (s, s.Contours().FirstOrDefault() ?? throw new InvalidOperationException($"В эскизе «{s.Name}» нет замкнутого контура.")))];
        if (sections.Count < 2)
            throw new InvalidOperationException("Нужно минимум два сечения.");
        int pairs = Closed ? sections.Count : sections.Count - 1;
        for (int i = 0; i < pairs; i++)
        {
            var (s1, c1) = sections[i];
            var (s2, c2) = sections[(i + 1) % sections.Count];
            if (Math.Abs(s1.Frame.Z.Dot(s2.Frame.Z)) < 1 - 1e-6)
                throw new InvalidOperationException("Сечения должны лежать на параллельных плоскостях.");
            Vec3 o1 = s1.Frame.Point(c1.Moments.Centre), o2 = s2.Frame.Point(c2.Moments.Centre), h = o2 - o1;
            if (Round(c1) && Round(c2) && (h - s1.Frame.Z * h.Dot(s1.Frame.Z)).Length() < Tol)
            {
                Add(model, Piece.Cone(Along(o1, h), c1.Segments[0].Radius, c2.Segments[0].Radius, h.Length(), Cut), Cut);
                continue;
            }
            bool first = c1.Moments.Area >= c2.Moments.Area;
            (Sketch big, Contour shape, Sketch other) = first ? (s1, c1, s2) : (s2, c2, s1);
            double d = big.Frame.Local(other.Frame.Origin).Z;
            Add(model, Extruded(big.Frame, shape, d >= 0 ? 1 : -1, 0, Math.Abs(d), Cut), Cut);
        }
    }

    private static bool Round(Contour c) => c.Segments is [{ IsArc: true }];
}
