// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Массо-центровочные характеристики: мм³, г, мм², центр масс в мм.</summary>
public partial interface IMassInertiaParam7
{
    double Volume { get; }
    double Mass { get; }
    double Area { get; }
    double Xc { get; }
    double Yc { get; }
    double Zc { get; }
}
