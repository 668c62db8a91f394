// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Сечение: площадь, мм², центр тяжести и габарит в мире, центральные моменты около осей U и V плоскости, мм⁴.</summary>
public partial interface ISectionParam7
{
    double Area { get; }

    /// <summary>{x, y, z}.</summary>
    double[] Centre { get; }

    /// <summary>{x1, y1, z1, x2, y2, z2}.</summary>
    double[] Gabarit { get; }

    double Ju { get; }
    double Jv { get; }
}
