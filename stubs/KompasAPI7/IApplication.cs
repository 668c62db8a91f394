// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Приложение КОМПАС.</summary>
public partial interface IApplication
{
    /// <summary>Окно видимо.</summary>
    bool Visible { get; set; }

    /// <summary>Имя приложения: краткое или полное (с версией и редакцией).</summary>
    string ApplicationName(bool fullName);

    /// <summary>Версия системы.</summary>
    bool GetSystemVersion(out int major, out int minor, out int release, out int build);

    /// <summary>Завершить КОМПАС.</summary>
    void Quit();
}
