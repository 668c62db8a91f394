// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Грань тела; точки — {x, y, z} в системе детали, мм.</summary>
public partial interface IFace7
{
    ksSurfaceTypeEnum SurfaceType { get; }

    double Area { get; }

    /// <summary>Центр тяжести поверхности (может лежать вне грани).</summary>
    double[] Centre { get; }

    /// <summary>Точка на самой грани.</summary>
    double[] PointOnFace { get; }

    /// <summary>Внешняя нормаль плоской грани; у прочих null.</summary>
    double[]? Normal { get; }

    /// <summary>Ось грани вращения: точка и единичное направление {x, y, z, dx, dy, dz}; у плоской null.</summary>
    double[]? Axis { get; }

    double Radius { get; }

    IEdge7[] Edges { get; }
}
