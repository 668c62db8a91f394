/*
 * Tests the server plumbing around tool calls. Covered are module modes read from the environment,
 * hidden and disabled tools, confirmation of destructive calls through elicitation, error text and
 * the call log, and cache metadata on catalogue listings. Most tests call delete_variable with
 * both a name and unused=true, which fails with the fixed BothText. This makes it a call whose
 * outcome is known whether it is refused beforehand or runs.
 */
using System.Runtime.InteropServices;
using Kompas.Mcp.Core.Startup;
using Kompas.Mcp.Host;
using ModelContextProtocol.Protocol;

namespace Kompas.Mcp.Tests;

public class PlumbingTests
{
    private static readonly Dictionary<string, object?> Both = new() { ["name"] = "x", ["unused"] = true };
    private const string BothText = "Задано и имя 'x', и unused=true. Выберите одно: точечное удаление или вычистка неиспользуемых.";

    private static string Text(CallToolResult result) =>
        string.Join("\n", result.Content.OfType<TextContentBlock>().Select(block => block.Text));

    private static string EnableLog(TestServer server) =>
        server.Log.Enable(Path.Combine(Path.GetTempPath(), "kompas-plumbing-" + Guid.NewGuid().ToString("N")));

    [Fact]
    public async Task HiddenModuleIsMissingFromList()
    {
        // A hidden module's tools are missing from the listing altogether.
        await using var server = await TestServer.StartAsync(new Dictionary<string, ToolModuleMode> { ["drawings"] = ToolModuleMode.Hidden });
        var names = (await server.Client.ListToolsAsync()).Select(tool => tool.Name).ToList();
        Assert.DoesNotContain(names, name => name.StartsWith("drawing_") || name == "describe_drawing");
        Assert.Contains("document_create", names);
    }

    [Fact]
    public async Task DisabledModuleCallIsErrorTextNamingModuleAndVariable()
    {
        await using var server = await TestServer.StartAsync(new Dictionary<string, ToolModuleMode> { ["variables"] = ToolModuleMode.Disabled });
        var log = EnableLog(server);
        // A disabled tool stays listed; only calling it is refused.
        Assert.Contains("delete_variable", (await server.Client.ListToolsAsync()).Select(tool => tool.Name));
        var result = await server.CallAsync("delete_variable", Both);
        Assert.True(result.IsError);
        Assert.Equal("Инструмент delete_variable отключён вместе с модулем variables (KOMPAS_MCP_MODULE_VARIABLES=disabled). "
            + "Включить: KOMPAS_MCP_MODULE_VARIABLES=enabled и перезапуск сервера.", Text(result));
        var line = File.ReadAllLines(log).Single(l => l.Contains("\"tool\":\"delete_variable\""));
        // A refused call is still logged, with zero duration, ok false and its arguments.
        Assert.Contains("\"durationMs\":0,\"ok\":false", line);
        Assert.Contains("\"arguments\":{\"name\":\"x\",\"unused\":true}", line);
    }

    [Fact]
    public async Task DestructiveCallAsksTheUserFirst()
    {
        // The first prompt is declined and the second accepted; an empty queue at the end proves
        // exactly two prompts were made.
        var answers = new Queue<string>(["decline", "accept"]);
        string? asked = null;
        await using var server = await TestServer.StartAsync(confirm: ConfirmMode.Ask, clientOptions: new()
        {
            Handlers = new() { ElicitationHandler = (request, _) =>
            {
                asked = request?.Message;
                return ValueTask.FromResult(new ElicitResult { Action = answers.Dequeue() });
            } },
        });
        // A call that is not destructive never prompts.
        await server.TextAsync("kompas_status");
        Assert.Null(asked);

        var declined = await server.CallAsync("delete_variable", Both);
        Assert.True(declined.IsError);
        Assert.Equal("Вызов delete_variable не выполнен: пользователь не подтвердил.", Text(declined));
        Assert.Equal("Подтвердите необратимое действие: delete_variable(name=\"x\", unused=true).", asked);

        // Once accepted, the call runs and fails on its own argument check.
        Assert.Equal(BothText, await server.TextAsync("delete_variable", Both));
        Assert.Empty(answers);
    }

    [Fact]
    public async Task ClientWithoutElicitationPassesDestructiveCall()
    {
        // With no elicitation handler the client cannot be asked, so the call goes ahead.
        await using var server = await TestServer.StartAsync(confirm: ConfirmMode.Ask);
        Assert.Equal(BothText, await server.TextAsync("delete_variable", Both));
    }

    [Fact]
    public async Task ExceptionComesBackAsPlainTextAndIsLogged()
    {
        await using var server = await TestServer.StartAsync();
        var log = EnableLog(server);
        var result = await server.CallAsync("delete_variable", Both);
        Assert.True(result.IsError);
        Assert.Equal(BothText, Text(result));
        // Prompt fetches are logged as well, under the prompt name, with both the client's and the
        // negotiated protocol version.
        await server.Client.GetPromptAsync("part", new Dictionary<string, object?> { ["task"] = "втулка" });
        var lines = File.ReadAllLines(log);
        Assert.Contains(lines, l => l.Contains("\"tool\":\"delete_variable\"") && l.Contains($"\"ok\":false,\"error\":\"{BothText}\""));
        var version = server.Client.NegotiatedProtocolVersion;
        Assert.Contains(lines, l => l.Contains("\"tool\":\"part\"") && l.Contains($"\"protocol\":\"{version}\",\"negotiated\":\"{version}\""));
    }

    [Fact]
    public async Task CatalogueIsOrderedMarkedAndCacheable()
    {
        var ttl = TimeSpan.FromMinutes(5);
        await using var server = await TestServer.StartAsync(ttl: ttl);
        Assert.Equal("kompas-mcp", server.Client.ServerInfo?.Name);
        Assert.Contains("kompas_connect", server.Client.ServerInstructions);
        var tools = await server.Client.ListToolsAsync(new ListToolsRequestParams());
        // The first five tools come in a fixed order.
        Assert.Equal(["kompas_connect", "kompas_status", "set_operation_log", "help", "document_create"],
            tools.Tools.Take(5).Select(tool => tool.Name));
        Assert.Equal(["kompas_connect", "kompas_status", "help"],
            tools.Tools.Where(tool => tool.Meta?["anthropic/alwaysLoad"] is not null).Select(tool => tool.Name));
        // No input schema advertises a null default.
        Assert.DoesNotContain(tools.Tools, tool => tool.InputSchema.GetRawText().Contains("\"default\":null"));
        // The TTL passed to StartAsync reaches every listing: tools, prompts, resources and
        // resource templates.
        Assert.Equal(ttl, tools.TimeToLive);
        Assert.Equal(CacheScope.Public, tools.CacheScope);
        Assert.Equal(ttl, (await server.Client.ListPromptsAsync(new ListPromptsRequestParams())).TimeToLive);
        Assert.Equal(ttl, (await server.Client.ListResourcesAsync(new ListResourcesRequestParams())).TimeToLive);
        Assert.Equal(ttl, (await server.Client.ListResourceTemplatesAsync(new ListResourceTemplatesRequestParams())).TimeToLive);
    }

    [Fact]
    public void ModulesFollowToolClasses()
    {
        Assert.Equal(15, ToolModules.EnvVarByModule.Count);
        Assert.Equal("KOMPAS_MCP_MODULE_DRAWINGS", ToolModules.EnvVarByModule["drawings"]);
        Assert.Equal("features", ToolModules.ModuleOf("extrude"));
        Assert.Equal("preview", ToolModules.ModuleOf("model_preview"));
        Assert.Null(ToolModules.ModuleOf("nope"));
        // Hiding system hides its three tools; disabling thread disables just that tool.
        var modes = new Dictionary<string, ToolModuleMode> { ["system"] = ToolModuleMode.Hidden, ["thread"] = ToolModuleMode.Disabled };
        Assert.Equal(["kompas_connect", "kompas_status", "set_operation_log"], ToolModules.HiddenToolNames(modes).Order());
        Assert.Equal(new[] { "thread" }, ToolModules.DisabledToolNames(modes));
    }

    [Fact]
    public void ModesParseFromEnvironment()
    {
        try
        {
            // Values are trimmed and matched case-insensitively.
            Environment.SetEnvironmentVariable("KOMPAS_MCP_MODULE_VISION", " Hidden ");
            Environment.SetEnvironmentVariable("KOMPAS_MCP_MODULE_HELP", "disabled");
            Environment.SetEnvironmentVariable(DestructiveConfirmation.EnvVar, "ALLOW");
            var modes = ToolModules.ReadModesFromEnvironment();
            Assert.Equal(ToolModuleMode.Hidden, modes["vision"]);
            Assert.Equal(ToolModuleMode.Disabled, modes["help"]);
            // A module with no variable set defaults to Enabled.
            Assert.Equal(ToolModuleMode.Enabled, modes["documents"]);
            Assert.Equal(ConfirmMode.Allow, DestructiveConfirmation.ReadFromEnvironment());

            Environment.SetEnvironmentVariable("KOMPAS_MCP_MODULE_HELP", "off");
            Environment.SetEnvironmentVariable(DestructiveConfirmation.EnvVar, "yes");
            // Unknown words throw, and the message names the variable or the allowed values.
            Assert.Contains("KOMPAS_MCP_MODULE_HELP", Assert.Throws<ArgumentException>(ToolModules.ReadModesFromEnvironment).Message);
            Assert.Contains("ask | allow", Assert.Throws<ArgumentException>(() => DestructiveConfirmation.ReadFromEnvironment()).Message);
        }
        finally
        {
            // Process-wide variables are cleared so other tests see the defaults; afterwards
            // confirmation falls back to Ask.
            foreach (var variable in new[] { "KOMPAS_MCP_MODULE_VISION", "KOMPAS_MCP_MODULE_HELP", DestructiveConfirmation.EnvVar })
                Environment.SetEnvironmentVariable(variable, null);
        }
        Assert.Equal(ConfirmMode.Ask, DestructiveConfirmation.ReadFromEnvironment());
    }

    [Fact]
    public void ErrorTextAndClientDeclarations()
    {
        // ArgumentException text is returned bare, while other exceptions are prefixed with the
        // tool name.
        Assert.Equal("Плохо.", ToolErrorText.Describe("extrude", new ArgumentException("Плохо.", "depth")));
        Assert.Equal("extrude: Сбой.", ToolErrorText.Describe("extrude", new InvalidOperationException("Сбой.")));
        // Argument errors carry no hidden detail; for others it is the exception chain with the
        // COM HRESULT in hex.
        Assert.Null(ToolErrorText.HiddenDetail(new ArgumentException("Плохо.")));
        Assert.Equal("System.InvalidOperationException → System.Runtime.InteropServices.COMException 0x80004005: E",
            ToolErrorText.HiddenDetail(new InvalidOperationException("Сбой.", new COMException("E", unchecked((int)0x80004005)))));

        // Gives null without an elicitation capability, "form" for an empty declaration and
        // "form+url" when both modes are declared.
        Assert.Null(ToolCallLog.ElicitationLevel(new ClientCapabilities()));
        Assert.Equal("form", ToolCallLog.ElicitationLevel(new() { Elicitation = new() }));
        Assert.Equal("form+url", ToolCallLog.ElicitationLevel(new() { Elicitation = new() { Form = new(), Url = new() } }));
        // The version is read from the client's meta entry, and null meta gives null.
        Assert.Equal("2026-07-28", ClientProtocol.Version(new() { ["io.modelcontextprotocol/protocolVersion"] = "2026-07-28" }));
        Assert.Null(ClientProtocol.Version(null));
    }
}
