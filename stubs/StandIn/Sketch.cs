// Stand-in КОМПАС: эскиз детали.
using System.Text.Json.Serialization;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class Sketch : Feature, ISketch
{
    public List<SketchObject> Objects { get; set; } = [];

    [JsonIgnore]
    public Frame Frame { get; private set; } = Frame.World;

    [JsonIgnore]
    public bool IsEditing { get; private set; }

    public double[] Placement => [.. new[] { Frame.Origin, Frame.X, Frame.Y, Frame.Z }.SelectMany(v => new[] { v.X, v.Y, v.Z })];

    public IDrawingContainer BeginEdit()
    {
        IsEditing = true;
        return new SketchCanvas(Objects, this);
    }

    public void EndEdit()
    {
        IsEditing = false;
        Model?.Rebuild();
    }

    public override void Build(Model3D model)
    {
        if (Name.Length == 0) Name = $"Эскиз:{model.Features.OfType<Sketch>().Count()}";
        Frame = SketchKinds.PlaneOf(BaseObjects.FirstOrDefault(), model, out string error) ?? Frame;
        Error = error;
    }

    public IReadOnlyList<Contour> Contours()
    {
        List<Segment> free = [.. Objects.Select(o => o switch
        {
            SketchLine { Style: not 3 } l => Segment.Line(l.X1, l.Y1, l.X2, l.Y2),
            SketchArc a => Segment.Arc(a.Xc, a.Yc, a.Radius, a.Angle1 * Math.PI / 180, a.Sweep * Math.PI / 180),
            SketchCircle c => Segment.Circle(c.Xc, c.Yc, c.Radius),
            _ => null,
        }).OfType<Segment>()];
        List<Contour> loops = [];
        while (free.Count > 0)
        {
            List<Segment> chain = [free[0]];
            free.RemoveAt(0);
            for (int k; !Near(chain[^1].B, chain[0].A) && (k = free.FindIndex(s => Near(s.A, chain[^1].B) || Near(s.B, chain[^1].B))) >= 0; free.RemoveAt(k))
                chain.Add(Near(free[k].A, chain[^1].B) ? free[k] : free[k].Reverse());
            if (Near(chain[^1].B, chain[0].A)) loops.Add(new Contour(chain));
        }
        return loops;
    }

    public (Vec3 A, Vec3 B)? AxisLine() =>
        Objects.OfType<SketchLine>().FirstOrDefault(l => l.Style == 3) is { } l ? (new(l.X1, l.Y1, 0), new(l.X2, l.Y2, 0)) : null;

    private static bool Near(Vec3 a, Vec3 b) => (a - b).Length() < 1e-6;
}
