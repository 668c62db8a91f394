using ModelContextProtocol.Protocol;

namespace Kompas.Mcp.Host;

/// <summary>Пометка списков (tools, prompts, resources, шаблоны) сроком, на который клиент может их запомнить.</summary>
public static class ToolCatalogCache
{
    /// <summary>Срок по умолчанию: каталог не меняется, пока сервер работает.</summary>
    public static readonly TimeSpan DefaultTtl = TimeSpan.FromHours(1);

    /// <summary>Ставит срок и общую область кэша: списки одинаковы для всех пользователей сервера.</summary>
    public static T Apply<T>(T result, TimeSpan ttl) where T : ICacheableResult
    {
        result.TimeToLive = ttl;
        result.CacheScope = CacheScope.Public;
        return result;
    }
}
