// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Цвет объекта.</summary>
public partial interface IColorParam7
{
    /// <summary>0xRRGGBB.</summary>
    int Color { get; }

    /// <summary>Прозрачность 0…1.</summary>
    double Transparency { get; }
}
