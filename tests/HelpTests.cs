using System.Text.RegularExpressions;
using Kompas.Mcp.Core.Help;
using ModelContextProtocol.Protocol;

namespace Kompas.Mcp.Tests;

public class HelpTests
{
    private static readonly HelpLibrary Library = new();

    private static async Task<string> Help(Dictionary<string, object?>? args = null)
    {
        // A new server per call, disposed when the call returns.
        await using var server = await TestServer.StartAsync();
        return await server.TextAsync("help", args);
    }

    [Fact]
    public async Task NoArgumentsGivesIndex()
    {
        var text = await Help();
        Assert.StartsWith("Справочник по инструментам сервера — 33 тем.", text);
        Assert.Contains("- threads — Резьба: Условная резьба и подбор номинала.", text);
    }

    [Fact]
    public async Task TopicGivesArticle() => Assert.StartsWith(
        "# Резьба\n(тема threads)", (await Help(new() { ["topic"] = "threads" })).ReplaceLineEndings("\n"));

    [Fact]
    public async Task UnknownTopicGivesNearHitsElseIndex()
    {
        // A misspelt topic gets close matches, while a topic unlike any article falls back to the
        // index.
        var near = await Help(new() { ["topic"] = "резьбы" });
        Assert.Contains("Темы «резьбы» в справочнике нет. Похожее:", near);
        Assert.Contains("- threads —", near);
        var none = await Help(new() { ["topic"] = "qqqzzz" });
        Assert.Contains("Оглавление:", none);
        Assert.Contains("- variables —", none);
    }

    [Fact]
    public async Task ToolGivesArticleListOrNearHits()
    {
        Assert.StartsWith("# Резьба", await Help(new() { ["tool"] = "thread" }));
        // extrude is linked to four articles, so a list comes back instead of a single article.
        Assert.StartsWith("Инструмент extrude — тем: 4.", await Help(new() { ["tool"] = "extrude" }));
        Assert.Equal("Отдельной статьи про kompas_status нет — смотрите описание инструмента в каталоге.",
            await Help(new() { ["tool"] = "kompas_status" }));
    }

    [Fact]
    public async Task QueryGivesHitsWithExcerptsElseIndex()
    {
        var hits = await Help(new() { ["query"] = "хендл устарел" });
        Assert.StartsWith("Найдено тем:", hits);
        Assert.Contains("## Хендлы эскизов и операций — help(topic=\"build-handles\")", hits);
        Assert.Contains("> Сбрасываются при смене документа", hits);
        Assert.StartsWith("По запросу «qqqzzz» ничего не нашлось. Оглавление:", await Help(new() { ["query"] = "qqqzzz" }));
    }

    [Fact]
    public async Task TopicThenToolThenQuery()
    {
        // With several arguments, topic wins over tool and tool wins over query.
        Assert.StartsWith("# Резьба", await Help(new() { ["topic"] = "threads", ["tool"] = "extrude", ["query"] = "разрез" }));
        Assert.StartsWith("# Резьба", await Help(new() { ["tool"] = "thread", ["query"] = "разрез" }));
    }

    [Fact]
    public async Task ResourcesListAndReadMarkdown()
    {
        await using var server = await TestServer.StartAsync();
        var uris = (await server.Client.ListResourcesAsync()).Select(r => r.Uri).ToList();
        Assert.Contains("kompas://help", uris);
        Assert.All(Library.Articles, a => Assert.Contains("kompas://help/" + a.Id, uris));
        var read = await server.Client.ReadResourceAsync("kompas://help/threads");
        Assert.StartsWith("# Резьба", ((TextResourceContents)read.Contents[0]).Text);
    }

    [Fact]
    public void FindRanksTitleFirstAndQuotesMatchingLines()
    {
        // Title matches rank first.
        Assert.Equal("threads", Library.Find("резьбу", 5)[0].Article.Id);
        Assert.Equal("build-handles", Library.Find("хендл", 5)[0].Article.Id);
        var hit = Library.Find("разрез", 5)[0];
        Assert.Equal("drawing-sections", hit.Article.Id);
        // Each excerpt line is a quoted line of the article that contains the query.
        Assert.All(hit.Excerpt.Split('\n'), l => Assert.Matches("^> .*разрез", l));
        // A limit of 0 still yields one hit.
        Assert.Single(Library.Find("хендл", 0));
        Assert.Empty(Library.Find("в qqqzzz", 5));
    }

    [Fact]
    public void GetAndForTool()
    {
        // Ids are looked up trimmed and case-insensitively.
        Assert.Equal("threads", Library.Get(" Threads ")?.Id);
        Assert.Null(Library.Get("nope"));
        Assert.Equal(["build-handles", "build-verification", "direct-editing", "parameter-expressions"],
            Library.ForTool("extrude").Select(a => a.Id));
        Assert.Empty(Library.ForTool("kompas_status"));
    }

    [Fact]
    public void EveryTopicNamedInSourceHasItsArticleAndNoOther()
    {
        // Walks four directories up from the test output folder to reach the src tree.
        var src = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src");
        // Matches topic=\"…\" as written inside C# string literals, which is why the pattern has
        // an escaped quote.
        var named = Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"topic=\\""([a-z0-9-]+)").Select(m => m.Groups[1].Value))
            .ToHashSet();
        // Sorted sets are compared, so every cited topic has an article and every article is
        // cited.
        Assert.Equal(named.Order(), Library.Articles.Select(a => a.Id).Order());
    }
}
