namespace Kompas.Mcp.Core;

/// <summary>Режим подключения к КОМПАС.</summary>
public enum KompasInstanceMode
{
    /// <summary>Окно пользователя: присоединиться к запущенному, иначе запустить.</summary>
    Shared,

    /// <summary>Свой скрытый экземпляр, закрывается вместе с сервером.</summary>
    Private,

    /// <summary>Только присоединиться к запущенному.</summary>
    Attach
}
