namespace Kompas.Mcp.Core.Help;

/// <summary>Статья справочника: тема, заголовок, сводка в одну строку, текст и инструменты, о которых она.</summary>
public sealed record HelpArticle(string Id, string Title, string Summary, string Body, IReadOnlyList<string> Tools)
{
    /// <summary>Строка оглавления: тема, заголовок и сводка.</summary>
    public string IndexLine() => $"{Id} — {Title}: {Summary}";
}
