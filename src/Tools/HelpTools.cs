/*
 * Answers the server's "help" tool from a shared HelpLibrary. Help picks one of four paths: a
 * non-blank topic comes first, then tool, then query, and with none of them the index is returned.
 * Each path turns library lookups into plain text. Where no topic matches, it falls back to near
 * matches or to the full index, and where no tool matches, to near matches or a bare note, so no
 * path throws. Render formats one article and is public and static, so it needs only the article
 * and no library.
 */
using System.ComponentModel;
using System.Text;
using Kompas.Mcp.Core.Help;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>
/// Помощь по самому серверу: маршруты к возможностям и ловушки. Приоритет параметров — topic, затем
/// tool, затем query; без аргументов — оглавление.
/// </summary>
[McpServerToolType]
public sealed class HelpTools
{
    private readonly HelpLibrary _library;

    public HelpTools(HelpLibrary library)
    {
        _library = library;
    }

    [McpServerTool(Name = "help", ReadOnly = true, OpenWorld = false),
     Description(
         "Справка по инструментам этого сервера (не по COM API): маршруты, ловушки. Без аргументов — "
         + "оглавление. Приоритет: topic, затем tool, затем query. Зови, когда инструмент повёл себя "
         + "неожиданно или ошибка называет тему.")]
    public string Help(
        [Description("Тема из оглавления — статья целиком")] string? topic = null,
        [Description("Поиск словами, с цитатами")] string? query = null,
        [Description("Имя инструмента — что о нём известно")] string? tool = null,
        [Description("Сколько результатов поиска")] int limit = 5)
    {
        // IsNullOrWhiteSpace lets a blank argument fall through to the next one: topic="  " with
        // tool="measure" goes to Tool. limit is read only on the query path.
        if (!string.IsNullOrWhiteSpace(topic))
        {
            return Topic(topic);
        }

        if (!string.IsNullOrWhiteSpace(tool))
        {
            return Tool(tool);
        }

        if (!string.IsNullOrWhiteSpace(query))
        {
            return Query(query, limit);
        }

        return Index();
    }

    /// <summary>
    /// Lists every article's index line under a header giving the library count. TrimEnd drops the
    /// newline left by the last AppendLine.
    /// </summary>
    private string Index()
    {
        var result = new StringBuilder();
        result.AppendLine($"Справочник по инструментам сервера — {_library.Count} тем.");
        result.AppendLine("Статья целиком: help(topic=\"<id>\"); поиск: help(query=\"…\"); по инструменту: help(tool=\"<имя>\").");
        result.AppendLine();
        foreach (HelpArticle article in _library.Articles)
        {
            result.AppendLine("- " + article.IndexLine());
        }

        return result.ToString().TrimEnd();
    }

    private string Topic(string topic)
    {
        // Tries an exact lookup with the raw topic first. Only on a miss is the same text reused
        // as a search for three near matches.
        HelpArticle? article = _library.Get(topic);
        if (article != null)
        {
            return Render(article);
        }

        IReadOnlyList<HelpHit> near = _library.Find(topic, 3);
        var answer = new StringBuilder($"Темы «{topic.Trim()}» в справочнике нет.");
        // With no near matches the whole index is listed instead, so an unknown topic still gets a
        // list of valid ids.
        if (near.Count > 0)
        {
            answer.AppendLine(" Похожее:");
            foreach (HelpHit hit in near)
            {
                answer.AppendLine("- " + hit.Article.IndexLine());
            }
        }
        else
        {
            answer.AppendLine(" Оглавление:");
            foreach (HelpArticle entry in _library.Articles)
            {
                answer.AppendLine("- " + entry.IndexLine());
            }
        }

        return answer.ToString().TrimEnd();
    }

    private string Tool(string tool)
    {
        // The tool name is trimmed before both ForTool and Find, so " measure " and "measure" look
        // up the same name.
        string name = tool.Trim();
        IReadOnlyList<HelpArticle> about = _library.ForTool(name);
        // One article is rendered in full. Several give a list of index lines plus a hint to call
        // by topic. None gives a note and near matches.
        if (about.Count == 1)
        {
            return Render(about[0]);
        }

        if (about.Count > 1)
        {
            var many = new StringBuilder($"Инструмент {name} — тем: {about.Count}.");
            many.AppendLine();
            foreach (HelpArticle article in about)
            {
                many.AppendLine("- " + article.IndexLine());
            }

            many.AppendLine();
            many.Append("Статья целиком: help(topic=\"<id>\").");
            // No TrimEnd is needed here because the last write is Append, which adds no trailing
            // newline.
            return many.ToString();
        }

        var none = new StringBuilder($"Отдельной статьи про {name} нет — смотрите описание инструмента в каталоге.");
        IReadOnlyList<HelpHit> near = _library.Find(name, 3);
        // Unlike Topic and Query, this path adds no index fallback: with no near matches only the
        // note is returned.
        if (near.Count > 0)
        {
            none.AppendLine(" Рядом:");
            foreach (HelpHit hit in near)
            {
                none.AppendLine("- " + hit.Article.IndexLine());
            }
        }

        return none.ToString().TrimEnd();
    }

    private string Query(string query, int limit)
    {
        // limit is passed to Find unchanged. When nothing is found, the full index follows the
        // message.
        IReadOnlyList<HelpHit> hits = _library.Find(query, limit);
        if (hits.Count == 0)
        {
            var none = new StringBuilder($"По запросу «{query.Trim()}» ничего не нашлось. Оглавление:");
            none.AppendLine();
            foreach (HelpArticle article in _library.Articles)
            {
                none.AppendLine("- " + article.IndexLine());
            }

            return none.ToString().TrimEnd();
        }

        var answer = new StringBuilder($"Найдено тем: {hits.Count} (запрос «{query.Trim()}»).");
        answer.AppendLine();
        // Each hit gets a blank line, then a heading with its title and the exact help(topic=…)
        // call, then the summary and the hit's excerpt.
        foreach (HelpHit hit in hits)
        {
            answer.AppendLine();
            answer.AppendLine($"## {hit.Article.Title} — help(topic=\"{hit.Article.Id}\")");
            answer.AppendLine(hit.Article.Summary);
            answer.AppendLine(hit.Excerpt);
        }

        return answer.ToString().TrimEnd();
    }

    /// <summary>
    /// Builds the title heading, the id line, the body, then the article's tool names joined by
    /// commas if it has any. TrimEnd removes trailing whitespace left by the body when there are no
    /// tools.
    /// </summary>
    public static string Render(HelpArticle article)
    {
        var result = new StringBuilder("# " + article.Title);
        result.AppendLine();
        result.AppendLine($"(тема {article.Id})");
        result.AppendLine();
        result.AppendLine(article.Body);
        if (article.Tools.Count > 0)
        {
            result.AppendLine();
            result.Append("Инструменты темы: " + string.Join(", ", article.Tools) + ".");
        }

        return result.ToString().TrimEnd();
    }
}
