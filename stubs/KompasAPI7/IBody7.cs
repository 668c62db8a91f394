// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Тело детали.</summary>
public partial interface IBody7
{
    /// <summary>Объём, мм³.</summary>
    double Volume { get; }

    /// <summary>Габарит в мире, мм.</summary>
    void GetGabarit(out double x1, out double y1, out double z1, out double x2, out double y2, out double z2);
}
