// Stand-in КОМПАС: вставка фрагмента; Content — его объекты в его координатах.
namespace Kompas.StandIn;

public sealed partial class FragmentInsert : SketchObject
{
    public FragmentPlacement At { get; set; }
    public List<SketchObject> Content { get; set; } = [];

    internal override IEnumerable<Vec3> Outline() => Content.Select(o => o.Moved(At)).OfType<SketchObject>().SelectMany(o => o.Outline());

    internal override SketchObject Moved(FragmentPlacement at) => this;
}
