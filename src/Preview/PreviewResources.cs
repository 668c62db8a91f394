using System.Security.Cryptography;
using System.Text;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Preview;

/// <summary>
/// Страница превью — статический ресурс интерфейса MCP Apps: одна на весь сервер, модель в неё не
/// подставляется, данные приходят результатом вызова инструмента. Страница встроена в сборку и
/// читается один раз за процесс.
/// </summary>
public static class PreviewResources
{
    private const string ResourceName = "Kompas.Mcp.Host.Preview.preview.html";

    private static readonly Lazy<string> Html = new(() =>
    {
        // A missing embedded resource throws on first access of Page or Uri, and Lazy caches that
        // exception.
        using var stream = typeof(PreviewResources).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException("Нет встроенного ресурса " + ResourceName + ".");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    });

    // Идентификатор ресурса — хэш содержимого страницы: URI меняется только вместе со страницей,
    // и клиент не держит в кэше устаревшую версию.
    private static readonly Lazy<string> VersionedUri = new(
        () => "ui://kompas/preview/" + Convert.ToHexStringLower(
                SHA256.HashData(Encoding.UTF8.GetBytes(Html.Value)))[..12]);

    /// <summary>Содержимое страницы превью.</summary>
    /// <returns>Текст HTML</returns>
    public static string Page => Html.Value;

    /// <summary>URI ресурса интерфейса: версионный, по содержимому страницы.</summary>
    public static string Uri => VersionedUri.Value;

    /// <summary>
    /// Ресурс для всего набора инструментов сервера — клиент берёт его один раз на сессию.
    /// </summary>
    /// <returns>Статический ресурс.</returns>
    public static McpServerResource Create()
    {
        // Страница — статичный текст из ресурса сборки.
        Func<TextResourceContents> read = () => new TextResourceContents
        {
            Uri = Uri,
            MimeType = McpApps.HtmlMimeType,
            Text = Page
        };

        // UriTemplate is the versioned URI itself, so it must match what McpApps.Apply writes into
        // the tool metadata.
        return McpServerResource.Create(read, new McpServerResourceCreateOptions
        {
            UriTemplate = Uri,
            Name = "model-preview",
            Title = "Превью модели",
            Description = "Вращаемое 3D-превью открытых деталей и сборок (MCP Apps), его открывает инструмент model_preview.",
            MimeType = McpApps.HtmlMimeType
        });
    }
}
