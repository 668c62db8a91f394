// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

public partial interface IKompasDocument3D
{
    /// <summary>Взгляд окна в СК модели: направление к зрителю и ось вверх, 6 чисел.</summary>
    double[] ViewOrientation { get; set; }

    /// <summary>Плоскости, оси, эскизы скрыты.</summary>
    bool HideAllAuxiliaryGeom { get; set; }

    /// <summary>Окно в растр (формат по расширению); resolution — DPI, 0 — экранное.</summary>
    bool SaveAsToRasterFormat(string fileName, int resolution, bool greyScale);
}
