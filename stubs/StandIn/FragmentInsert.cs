// Stand-in КОМПАС: вставка фрагмента в двумерный документ в памяти, не сам КОМПАС.
using Kompas6Constants;

namespace Kompas.StandIn;

/// <summary>Вставка фрагмента: ссылка на файл, копия или локальный фрагмент; содержимое — в координатах фрагмента.</summary>
public sealed partial class FragmentInsert : SketchObject
{
    public string Path { get; set; } = "";
    public ksInsertFragmentModeEnum Mode { get; set; }
    public FragmentPlacement At { get; set; }
    public string Name { get; set; } = "";

    /// <summary>Объекты фрагмента на момент вставки.</summary>
    public List<SketchObject> Content { get; set; } = [];

    public override DrawingObjectTypeEnum DrawingObjectType => DrawingObjectTypeEnum.ksDrInsertFragment;

    internal override IEnumerable<Vec3> Outline() => Content.Select(o => o.Moved(At)).OfType<SketchObject>().SelectMany(o => o.Outline());

    internal override SketchObject Moved(FragmentPlacement at) => this;
}
