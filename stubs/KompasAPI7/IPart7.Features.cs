// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IPart7
{
    /// <summary>Новая операция вне дерева (как NewEntity): задать опоры и параметры, затем <see cref="IFeature7.Create"/>.</summary>
    IFeature7 NewFeature(ksObj3dTypeEnum type);

    /// <summary>Тела детали по порядку.</summary>
    IBody7[] ResultBodies { get; }
}
