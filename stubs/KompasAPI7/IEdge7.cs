// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Ребро тела; точки — {x, y, z} в системе детали, мм.</summary>
public partial interface IEdge7
{
    ksCurveTypeEnum CurveType { get; }

    double Length { get; }

    /// <summary>Начало; у окружности совпадает с концом.</summary>
    double[] Start { get; }

    double[] End { get; }

    /// <summary>Центр окружности или дуги; у прочих null.</summary>
    double[]? Centre { get; }

    double Radius { get; }

    IFace7[] AdjacentFaces { get; }

    /// <summary>Угол между смежными гранями по материалу, градусы: меньше 180 — выпуклое, больше — вогнутое.</summary>
    double FacesAngle { get; }
}
