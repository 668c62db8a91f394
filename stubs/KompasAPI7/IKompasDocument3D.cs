// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Документ детали или сборки.</summary>
public partial interface IKompasDocument3D : IKompasDocument
{
    /// <summary>Модель верхнего уровня: сама деталь или сборка.</summary>
    IPart7 TopPart { get; }
}
