using Kompas.Mcp.Core.Help;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Resources;

/// <summary>
/// Ресурсы справочника <c>kompas://help[/тема]</c>: тот же Markdown, что отдаёт <c>help</c>, но под URI — клиенту
/// не нужен вызов инструмента. Содержимое считают при каждом чтении.
/// </summary>
public static class HelpResources
{
    /// <summary>URI оглавления.</summary>
    public const string IndexUri = "kompas://help";

    /// <summary>URI статьи по идентификатору.</summary>
    public static string ArticleUri(string id) => IndexUri + "/" + id;

    /// <summary>Ресурсы оглавления и статей по <c>library</c>: каждый читает свою статью по запросу.</summary>
    /// <param name="library">Библиотека справочника.</param>
    /// <returns>По ресурсу на оглавление и каждую статью.</returns>
    public static IReadOnlyList<McpServerResource> Create(HelpLibrary library)
    {
        // The index resource is always first and exists even when the library has no articles.
        var result = new List<McpServerResource>
        {
            McpServerResource.Create(() => RenderIndex(library), new()
            {
                UriTemplate = IndexUri,
                Name = "help-index",
                Title = "Справочник сервера: оглавление",
                Description = "Оглавление справочника по инструментам сервера: одна строка на тему.",
                MimeType = "text/markdown"
            })
        };

        foreach (var article in library.Articles)
        {
            // The URI and name come from the article Id, so duplicate Ids would give duplicate URIs.
            result.Add(McpServerResource.Create(() => Render(article), new()
            {
                UriTemplate = ArticleUri(article.Id),
                Name = article.Id,
                Title = article.Title,
                Description = article.Summary,
                MimeType = "text/markdown"
            }));
        }

        // One resource for the index plus one per article, e.g. 5 articles give 6 resources.
        return result;
    }

    /// <summary>Оглавление: те же строки, что у инструмента с пустой темой.</summary>
    /// <param name="library">Библиотека.</param>
    /// <returns>Markdown-текст.</returns>
    public static string RenderIndex(HelpLibrary library)
    {
        // A header line, a blank line, then one bullet per article; TrimEnd drops the final
        // newline.
        var lines = new System.Text.StringBuilder($"Справочник по инструментам сервера — {library.Count} тем.").AppendLine().AppendLine();
        foreach (var article in library.Articles) lines.AppendLine("- " + article.IndexLine());
        return lines.ToString().TrimEnd();
    }

    /// <summary>Статья целиком: Markdown.</summary>
    /// <param name="article">Статья.</param>
    /// <returns>Markdown-текст.</returns>
    public static string Render(HelpArticle article) => Tools.HelpTools.Render(article);
}
