using System.Text.RegularExpressions;

namespace Kompas.Mcp.Core.Help;

/// <summary>
/// Справочник, встроенный в Core: статьи Help/Articles/*.md, прочитанные один раз. Статья — строка «# Заголовок»,
/// строка сводки, строка «Инструменты: a, b», затем текст.
/// </summary>
public sealed partial class HelpLibrary
{
    private const string Prefix = "Kompas.Mcp.Core.Help.Articles.";
    private const string ToolsLine = "Инструменты:";

    public HelpLibrary()
    {
        var assembly = typeof(HelpLibrary).Assembly;
        Articles = [.. assembly.GetManifestResourceNames()
            .Where(n => n.StartsWith(Prefix, StringComparison.Ordinal))
            .Order(StringComparer.Ordinal)
            .Select(n =>
            {
                using var reader = new StreamReader(assembly.GetManifestResourceStream(n)!);
                return Parse(n[Prefix.Length..^".md".Length], reader.ReadToEnd());
            })];
    }

    /// <summary>Число статей.</summary>
    public int Count => Articles.Count;

    /// <summary>Статьи по алфавиту тем.</summary>
    public IReadOnlyList<HelpArticle> Articles { get; }

    /// <summary>Статья по теме; <c>null</c>, если такой нет.</summary>
    public HelpArticle? Get(string id) =>
        Articles.FirstOrDefault(a => a.Id.Equals(id.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>Статьи, в строке инструментов которых есть <paramref name="name"/>.</summary>
    public IReadOnlyList<HelpArticle> ForTool(string name) =>
        [.. Articles.Where(a => a.Tools.Contains(name.Trim(), StringComparer.OrdinalIgnoreCase))];

    /// <summary>
    /// Статьи со словами запроса, лучшие первыми: слово в теме или заголовке весит 4, среди инструментов 3,
    /// в сводке 2, в тексте 1; при равенстве — по теме. Не больше <paramref name="limit"/>, но хотя бы одна.
    /// </summary>
    public IReadOnlyList<HelpHit> Find(string query, int limit)
    {
        // Words under three letters («в», «на») would match nearly everything by stem.
        string[] stems = [.. Words(query).Where(w => w.Length > 2).Distinct().Select(w => w.Length > 5 ? w[..^2] : w)];
        return [.. Articles
            .Select(a => (Article: a, Score: stems.Sum(s => (Has(a.Id + " " + a.Title, s) ? 4 : 0)
                + (Has(string.Join(" ", a.Tools), s) ? 3 : 0) + (Has(a.Summary, s) ? 2 : 0) + (Has(a.Body, s) ? 1 : 0))))
            .Where(h => h.Score > 0)
            .OrderByDescending(h => h.Score).ThenBy(h => h.Article.Id, StringComparer.Ordinal)
            .Take(Math.Max(limit, 1))
            .Select(h => new HelpHit(h.Article, Excerpt(h.Article.Body, stems)))];
    }

    /// <summary>Две строки с наибольшим числом слов запроса, в порядке текста; без совпадений — первая строка.</summary>
    private static string Excerpt(string body, string[] stems)
    {
        string[] lines = body.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        List<int> best = [.. Enumerable.Range(0, lines.Length).Select(i => (i, Score: stems.Count(s => Has(lines[i], s))))
            .Where(l => l.Score > 0).OrderByDescending(l => l.Score).ThenBy(l => l.i).Take(2).Select(l => l.i).Order()];
        return string.Join("\n", (best.Count > 0 ? best : [0]).Select(i => "> " + lines[i]));
    }

    // Words are compared by stem so that Russian endings («резьба», «резьбу») still meet.
    private static bool Has(string text, string stem) => Words(text).Any(w => w.StartsWith(stem, StringComparison.Ordinal));

    private static IEnumerable<string> Words(string text) =>
        WordPattern().Matches(text.ToLowerInvariant().Replace('ё', 'е')).Select(m => m.Value);

    private static HelpArticle Parse(string id, string markdown)
    {
        string[] lines = markdown.ReplaceLineEndings("\n").Split('\n');
        if (lines.Length < 4 || !lines[0].StartsWith("# ", StringComparison.Ordinal)
            || !lines[2].StartsWith(ToolsLine, StringComparison.Ordinal) || string.Concat(lines[3..]).Trim().Length == 0)
            throw new InvalidOperationException($"Статья справки «{id}» не по формату: «# Заголовок», сводка, «{ToolsLine} …», текст.");
        return new HelpArticle(id, lines[0][2..].Trim(), lines[1].Trim(), string.Join("\n", lines[3..]).Trim(),
            lines[2][ToolsLine.Length..].Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
    }

    [GeneratedRegex(@"[\p{L}\p{Nd}_]+")]
    private static partial Regex WordPattern();
}
