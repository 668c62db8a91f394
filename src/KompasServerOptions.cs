/*
 * Fills in the server identity and instructions that the MCP server reports to clients.
 */
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host;

/// <summary>Имя, версия и краткая инструкция сервера для клиента.</summary>
public static class KompasServerOptions
{
    /// <summary>Заполняет сведения о сервере.</summary>
    public static void Apply(McpServerOptions options)
    {
        // Version is the assembly version cut to three parts, e.g. 1.2.3, or 0.0.0 when the
        // assembly has none.
        options.ServerInfo = new Implementation
        {
            Name = "kompas-mcp",
            Title = "КОМПАС-3D",
            Version = typeof(KompasServerOptions).Assembly.GetName().Version?.ToString(3) ?? "0.0.0",
        };
        // Plain text for the client's model: which tools to start with, units, and where help
        // lives.
        options.ServerInstructions =
            "Сервер управляет КОМПАС-3D: документы, эскизы, операции детали, переменные, исполнения, сборки, " +
            "чертежи, обмен моделями, проверка и снимки. Начните с kompas_connect; kompas_status — состояние. " +
            "Размеры в миллиметрах, дробная часть через точку. Когда инструмент ведёт себя неожиданно или ошибка " +
            "называет тему — help(topic=…), без аргументов — оглавление.";
    }
}
