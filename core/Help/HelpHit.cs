namespace Kompas.Mcp.Core.Help;

/// <summary>Найденная статья и цитата из строк, лучше всего совпавших с запросом.</summary>
public sealed record HelpHit(HelpArticle Article, string Excerpt);
