// Stand-in КОМПАС: управляющий размер без решателя — держит значение, геометрию не двигает.
using KompasAPI7;

namespace Kompas.StandIn;

public sealed partial class SketchDimension : SketchObject, IDimension
{
    public Variable Parameter { get; set; } = new();

    public double Value => Parameter.Value;

    internal override IEnumerable<Vec3> Outline() => [];

    internal override SketchObject? Moved(FragmentPlacement at) => null;
}
