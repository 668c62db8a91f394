// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IKompasDocument3D
{
    /// <summary>Записать модель в файл другого формата; binary — для STL.</summary>
    bool SaveAsToAdditionFormat(string fileName, D3FormatConvType format, bool binary);

    /// <summary>Прочитать файл другого формата в этот новый документ.</summary>
    bool LoadFromAdditionFormat(string fileName, D3FormatConvType format, bool createComponentFiles);
}
