// Stand-in КОМПАС: объект двумерного содержимого (эскиза, фрагмента) в памяти, не сам КОМПАС.
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>
/// Управляющий размер. Решателя нет: размер держит заданное значение (параметр узла эскиза, если он в эскизе),
/// геометрию не двигает.
/// </summary>
public sealed partial class SketchDimension : SketchObject, IDimension
{
    public ksSketchDimensionEnum Kind { get; set; }
    public SketchObject? First { get; set; }
    public int FirstPoint { get; set; }

    /// <summary>null — до начала координат (SecondPoint 0), оси X (1) или оси Y (2).</summary>
    public SketchObject? Second { get; set; }
    public int SecondPoint { get; set; }

    /// <summary>Параметр узла эскиза с выражением размера; у фрагмента — null.</summary>
    public Variable? Parameter { get; set; }

    public double Held { get; set; }

    public double Value => Parameter?.Value ?? Held;

    public override DrawingObjectTypeEnum DrawingObjectType => DrawingObjectTypeEnum.ksDrDimension;

    internal override IEnumerable<Vec3> Outline() => [];

    internal override SketchObject? Moved(FragmentPlacement at) => null;
}
