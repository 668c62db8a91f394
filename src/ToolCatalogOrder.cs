using ModelContextProtocol.Protocol;

namespace Kompas.Mcp.Host;

/// <summary>Порядок tools/list: подключение и справка, затем ход работы — документы, эскизы, операции, проверка….</summary>
public static class ToolCatalogOrder
{
    private static readonly Dictionary<string, int> Rank =
        ToolModules.Tools.Select((t, i) => (t.Tool, i)).ToDictionary(p => p.Tool, p => p.i);

    /// <summary>Инструменты в порядке каталога; незнакомые — в конце, в прежнем порядке.</summary>
    public static IList<Tool> Sort(IList<Tool> tools) => [.. tools.OrderBy(t => Rank.GetValueOrDefault(t.Name, int.MaxValue))];
}
