using ModelContextProtocol.Protocol;

namespace Kompas.Mcp.Host;

/// <summary>
/// Инструменты, которые клиент с отложенной загрузкой (поиском по инструментам) должен держать загруженными
/// всегда: без подключения, состояния и справки остальные не найти.
/// </summary>
public static class AlwaysLoadTools
{
    private const string MetaKey = "anthropic/alwaysLoad";

    private static readonly HashSet<string> Names = ["kompas_connect", "kompas_status", "help"];

    /// <summary>Помечает эти инструменты в <c>_meta</c>; остальные не трогает.</summary>
    public static void Apply(IList<Tool> tools)
    {
        foreach (var tool in tools.Where(t => Names.Contains(t.Name)))
        {
            // Прежняя _meta копируется: её узел может принадлежать общему описанию инструмента.
            var meta = tool.Meta?.DeepClone().AsObject() ?? [];
            meta[MetaKey] = true;
            tool.Meta = meta;
        }
    }
}
