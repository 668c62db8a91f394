// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

public partial interface IBody7
{
    /// <summary>Объём общей части с другим телом, мм³ (0 — касаются или порознь).</summary>
    double IntersectionVolume(IBody7 other);
}
