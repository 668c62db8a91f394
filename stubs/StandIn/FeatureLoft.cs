// Stand-in КОМПАС: по сечениям.
namespace Kompas.StandIn;

public sealed partial class FeatureLoft : FeatureOperation
{
    protected override void Make(Model3D model)
    {
        List<(Sketch Sketch, Contour Contour)> sections = [.. Refs.Select((_, i) => SketchAt(i)).Select(s => (s, Loops(s)[0]))];
        if (sections.Count < 2) throw Fail($"Нужно минимум два сечения.");
        for (int i = 0; i < (Closed ? sections.Count : sections.Count - 1); i++)
        {
            var ((s1, c1), (s2, c2)) = (sections[i], sections[(i + 1) % sections.Count]);
            if (Math.Abs(s1.Frame.Z.Dot(s2.Frame.Z)) < 1 - 1e-6) throw Fail($"Сечения должны лежать на параллельных плоскостях.");
            Vec3 o1 = s1.Frame.Point(c1.Moments.Centre), h = s2.Frame.Point(c2.Moments.Centre) - o1;
            if (c1.Segments is [{ IsArc: true } a1] && c2.Segments is [{ IsArc: true } a2] && (h - s1.Frame.Z * h.Dot(s1.Frame.Z)).Length() < Tol)
                Add(model, Piece.Cone(Along(o1, h), a1.Radius, a2.Radius, h.Length(), Cut), Cut);
            else
            {
                // Unlike a real loft, which blends between sections, non-circular pairs here just
                // extrude the larger section to the other's plane.
                var (big, shape, other) = c1.Moments.Area >= c2.Moments.Area ? (s1, c1, s2) : (s2, c2, s1);
                double d = big.Frame.Local(other.Frame.Origin).Z;
                Add(model, Extruded(big.Frame, shape, d >= 0 ? 1 : -1, 0, Math.Abs(d), Cut), Cut);
            }
        }
    }
}
