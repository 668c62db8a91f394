// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Условная резьба: что КОМПАС знает о грани под ней и где легла её ось.</summary>
public partial interface IThread : IFeature7
{
    /// <summary>Наружная (на валу); false — внутренняя (в отверстии). Известно после задания грани.</summary>
    bool Outer { get; }

    /// <summary>Диаметр цилиндрической грани, мм; 0 — грань не цилиндрическая.</summary>
    double FaceDiameter { get; }

    /// <summary>Длина грани вдоль оси, мм.</summary>
    double FaceLength { get; }

    /// <summary>Начало и конец оси резьбы: x1, y1, z1, x2, y2, z2.</summary>
    double[] Axis { get; }
}
