// Stand-in КОМПАС (не КОМПАС): компонент сборки — узел её дерева.
namespace Kompas.StandIn;

/// <summary>Копия модели из файла (тела в своей СК); их копии, поставленные по Placement, — тела сборки.</summary>
public sealed partial class Component : Feature
{
    public string FileName { get; set; } = "";

    public Model3D Part { get; set; } = new();

    internal List<Body> Placed { get; private set; } = [];

    public override void Build(Model3D model)
    {
        Part.Owner = this;
        Part.Rebuild();
        double[] p = Part.Placement;
        Vec3 x = new(p[3], p[4], p[5]), y = new(p[6], p[7], p[8]);
        Frame at = new(new(p[0], p[1], p[2]), x, y, x.Cross(y));
        Placed = [.. Part.Bodies.Select(b => new Body { Name = b.Name, Pieces = [.. b.Pieces.Select(q => q with { Frame = q.Frame.In(at) })] })];
        model.Bodies.AddRange(Placed);
    }
}
