// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

public partial interface IKompasDocument3D
{
    /// <summary>Измерить два объекта: грань, ребро, вершина, тело, точка {x, y, z} или базовый объект (IPart7.DefaultObject).</summary>
    IMeasureResult7 Measure(object first, object second);
}
