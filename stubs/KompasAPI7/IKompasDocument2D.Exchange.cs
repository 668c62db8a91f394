// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

public partial interface IKompasDocument2D
{
    /// <summary>Прочитать чертёж AutoCAD (DXF, DWG) в этот новый документ; false — не прочитан.</summary>
    bool LoadFromAdditionFormat(string fileName);
}
