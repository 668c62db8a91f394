// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

public partial interface IKompasDocument2D
{
    /// <summary>Прочитать DXF/DWG в этот новый документ.</summary>
    bool LoadFromAdditionFormat(string fileName);
}
