/*
 * Covers connection, status, the operation log, tool and prompt listing, and the parsing of
 * instance modes and log paths. Connection tests rely on the assembly found in the interop folder
 * that TestServer sets. One test points that variable at a folder without the interop assembly and
 * restores it in finally, which is why the assembly runs tests one at a time. Another quits the
 * application through KompasSession to check how a lost connection is reported and recovered.
 */
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Diagnostics;
using Kompas.Mcp.Core.Interop;

namespace Kompas.Mcp.Tests;

public class SystemTests
{
    [Fact]
    public async Task ConnectAnswersVersionModeAndIsHarmlessTwice()
    {
        await using var server = await TestServer.StartAsync();
        // The first connect chooses the instance mode, which the second call does not change.
        var first = await server.TextAsync("kompas_connect", new() { ["instance"] = "private", ["autoValidate"] = false });
        Assert.Contains("Подключено к КОМПАС 24.0.0 (build 1, КОМПАС-3D v24 (stand-in)), ProgID KOMPAS.Application.7", first);
        Assert.Contains("Режим: private", first);
        Assert.Contains("Авто-валидация выключена", first);
        var again = await server.TextAsync("kompas_connect", new() { ["instance"] = "shared", ["visible"] = true });
        // Asking for shared on an open connection keeps private, but the visible flag is still
        // applied.
        Assert.Contains("Режим: private", again);
        Assert.Contains("Окно КОМПАС показано", again);
    }

    [Fact]
    public async Task ConnectRefusesBadModeAndAttachWithoutRunningKompas()
    {
        await using var server = await TestServer.StartAsync();
        // CallAsync is used here because the test needs the IsError flag, not just the text.
        var bad = await server.CallAsync("kompas_connect", new() { ["instance"] = "remote" });
        Assert.True(bad.IsError);
        var attach = await server.TextAsync("kompas_connect", new() { ["instance"] = "attach" });
        Assert.Contains("Запущенного КОМПАС нет", attach);
        Assert.Contains("Не подключено", await server.TextAsync("kompas_status"));
    }

    [Fact]
    public async Task StatusTellsConnectedAndLostConnection()
    {
        await using var server = await TestServer.StartAsync();
        await server.TextAsync("kompas_connect");
        Assert.Contains("Подключено: КОМПАС 24.0.0", await server.TextAsync("kompas_status"));
        // The session is taken from the host's service container so the test can act on the
        // application directly.
        var session = (KompasSession)server.Services.GetService(typeof(KompasSession))!;
        await session.RunAsync(app => app.Quit());
        // After Quit, any further RunAsync is expected to throw InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => session.RunAsync(app => app.Visible));
        Assert.Contains("Подключение ПОТЕРЯНО", await server.TextAsync("kompas_status"));
        // Calling connect again after the loss is expected to connect afresh.
        Assert.Contains("Подключено к КОМПАС", await server.TextAsync("kompas_connect"));
    }

    [Fact]
    public async Task StatusAndConnectWithoutInteropNameTheSetting()
    {
        await using var server = await TestServer.StartAsync();
        // The temp folder lacks the interop assembly. Since the variable is process-wide, finally
        // puts back the folder TestServer uses.
        Environment.SetEnvironmentVariable(KompasInteropLoader.DirectoryVariable, Path.GetTempPath());
        try
        {
            var text = await server.TextAsync("kompas_status");
            Assert.Contains("Сервер не может обратиться к КОМПАС", text);
            Assert.Contains(KompasInteropLoader.DirectoryVariable, text);
            var connect = await server.TextAsync("kompas_connect");
            Assert.Contains($"kompas_connect: В каталоге {KompasInteropLoader.DirectoryVariable}=", connect);
        }
        finally
        {
            Environment.SetEnvironmentVariable(KompasInteropLoader.DirectoryVariable, TestServer.InteropDirectory);
        }
    }

    [Fact]
    public async Task OperationLogWritesOneLinePerCall()
    {
        // The folder name gets a GUID so each run has its own log file, which Single then finds.
        var folder = Path.Combine(Path.GetTempPath(), "kompas-oplog-" + Guid.NewGuid().ToString("N"));
        await using var server = await TestServer.StartAsync();
        var enabled = await server.TextAsync("set_operation_log", new() { ["enabled"] = true, ["path"] = folder });
        Assert.Contains("Журнал операций включён: " + folder, enabled);
        await server.TextAsync("kompas_status");
        Assert.Contains("выключен", await server.TextAsync("set_operation_log", new() { ["enabled"] = false }));
        var lines = File.ReadAllLines(Directory.GetFiles(folder, "*.jsonl").Single());
        // Exactly two lines are expected, with the kompas_status call second.
        Assert.Equal(2, lines.Length);
        Assert.Contains("\"tool\":\"kompas_status\"", lines[1]);
        Assert.Contains("\"session\":\"" + OperationLogSession.Id, lines[1]);
        Assert.Contains("\"result\":\"Не подключено", lines[1]);
        // Enabling without a path reuses the folder set earlier.
        Assert.Contains(folder, await server.TextAsync("set_operation_log", new() { ["enabled"] = true }));
    }

    [Fact]
    public async Task ServerListsToolsAndFillsPrompts()
    {
        await using var server = await TestServer.StartAsync();
        // The count covers all tools registered when no module modes are passed to StartAsync.
        Assert.Equal(71, (await server.Client.ListToolsAsync()).Count);
        var prompts = await server.Client.ListPromptsAsync();
        // Order sorts the names, so the check does not depend on listing order.
        Assert.Equal(["assembly", "drawing", "import-edit-export", "part"], prompts.Select(p => p.Name).Order());
        var part = await server.Client.GetPromptAsync("part", new Dictionary<string, object?> { ["task"] = "втулка Ø20" });
        Assert.Contains("Задача: втулка Ø20",
            ((ModelContextProtocol.Protocol.TextContentBlock)part.Messages[0].Content).Text);
    }

    [Theory]
    [InlineData("shared", KompasInstanceMode.Shared)]
    [InlineData(" Private ", KompasInstanceMode.Private)]
    [InlineData("ATTACH", KompasInstanceMode.Attach)]
    [InlineData("", null)]
    public void ModeWordsParse(string word, KompasInstanceMode? mode) =>
        Assert.Equal(mode, KompasInstanceSettings.ParseOptional(word));

    [Fact]
    public void LogPathRules()
    {
        var now = new DateTime(2026, 1, 2, 3, 4, 5);
        var folder = Path.GetTempPath();
        // Given only a folder, the file name is built from the timestamp passed in and the path is
        // made absolute.
        Assert.Equal(Path.Combine(Path.GetFullPath(folder), "kompas-mcp-20260102-030405.jsonl"),
            OperationLog.ResolveFile(folder, null, null, now));
        // When the second argument is set, it wins over the third.
        Assert.Equal(Path.GetFullPath("a/b.jsonl"), OperationLog.ResolveFile(null, Path.GetFullPath("a/b.jsonl"), "c.jsonl", now));
        // A blank first argument counts as absent, so the third is used.
        Assert.Equal(Path.GetFullPath("c.jsonl"), OperationLog.ResolveFile(" ", null, "c.jsonl", now));
        Assert.Throws<ArgumentException>(() => OperationLog.ResolveFile(null, null, null, now));
        // A first argument naming a .txt file is refused.
        Assert.Throws<ArgumentException>(() => OperationLog.ResolveFile("log.txt", null, null, now));
    }
}
