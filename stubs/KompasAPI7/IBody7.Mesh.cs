// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

public partial interface IBody7
{
    /// <summary>Треугольники поверхности: по 12 чисел — три вершины (против часовой снаружи), мм, и нормаль.</summary>
    double[] GetTessellation();
}
