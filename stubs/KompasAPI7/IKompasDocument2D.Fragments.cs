// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Чертёж или фрагмент.</summary>
public partial interface IKompasDocument2D : IKompasDocument
{
    /// <summary>Содержимое, куда идут новые объекты: активный вид чертежа, у фрагмента — весь документ.</summary>
    IDrawingContainer ActiveContainer { get; }
}
