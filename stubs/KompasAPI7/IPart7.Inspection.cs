// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

public partial interface IPart7
{
    /// <summary>Характеристики всех тел при плотности детали.</summary>
    IMassInertiaParam7 MassInertiaParam { get; }

    IColorParam7 ColorParam { get; }

    /// <summary>Модель ждёт пересборки: построенное не отвечает нынешним значениям переменных и параметров.</summary>
    bool NeedRebuild { get; }
}
