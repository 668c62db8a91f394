/*
 * Hosts the real server registration in-process and connects an MCP client to it over two
 * in-memory pipes. StartAsync sets the interop folder variable, builds the host with the Kompas
 * services and tools, starts it, and only then creates the client on the opposite pipe ends. Tests
 * call tools through CallAsync or TextAsync and reach services through Services. Disposal closes
 * the client before stopping and disposing the host.
 */
using System.IO.Pipelines;
using Kompas.Mcp.Core.Diagnostics;
using Kompas.Mcp.Core.Interop;
using Kompas.Mcp.Host;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

// Тесты меняют переменные окружения процесса (каталог interop, режимы модулей) — параллельно их не гоняем.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kompas.Mcp.Tests;

/// <summary>
/// Сервер в процессе теста: та же регистрация, что в Program.cs, клиент MCP через пару потоков в памяти,
/// stand-in КОМПАС грузится через <see cref="KompasInteropLoader"/> из вывода сборки stubs/.
/// </summary>
public sealed class TestServer : IAsyncDisposable
{
    /// <summary>
    /// The host owns the server and its services and is stopped in DisposeAsync.
    /// </summary>
    private readonly IHost _host;

    private TestServer(IHost host, McpClient client, OperationLog log)
    {
        _host = host;
        Client = client;
        Log = log;
    }

    public McpClient Client { get; }
    public OperationLog Log { get; }
    public IServiceProvider Services => _host.Services;

    /// <summary>Каталог вывода stubs/ — interop-каталог тестов.</summary>
    public static string InteropDirectory { get; } = Path.GetFullPath(Path.Combine(
        AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "bin",
        new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net10.0"));

    /// <summary>
    /// By default no module modes are passed and confirmation is Allow. A null clientOptions gives
    /// the client its defaults.
    /// </summary>
    public static async Task<TestServer> StartAsync(
        IReadOnlyDictionary<string, ToolModuleMode>? modes = null, ConfirmMode? confirm = ConfirmMode.Allow,
        TimeSpan? ttl = null, McpClientOptions? clientOptions = null)
    {
        // The variable is set before the host is built, and it affects the whole process.
        Environment.SetEnvironmentVariable(KompasInteropLoader.DirectoryVariable, InteropDirectory);
        // toServer carries client to server and toClient carries server to client. Each side reads
        // one pipe and writes the other.
        var toServer = new Pipe();
        var toClient = new Pipe();
        var builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder();
        // Clearing the providers keeps host logging out of the test output.
        builder.Logging.ClearProviders();
        // The returned OperationLog goes to AddKompasTools and is exposed as Log.
        var log = builder.Services.AddKompasServices();
        builder.Services.AddMcpServer()
            .WithStreamServerTransport(toServer.Reader.AsStream(), toClient.Writer.AsStream())
            .AddKompasTools(log, ttl, modes ?? new Dictionary<string, ToolModuleMode>(), confirm);
        var host = builder.Build();
        // McpClient.CreateAsync talks to the server over the pipes, so the host is started first.
        await host.StartAsync();
        var client = await McpClient.CreateAsync(
            new StreamClientTransport(toServer.Writer.AsStream(), toClient.Reader.AsStream()), clientOptions);
        return new TestServer(host, client, log);
    }

    /// <summary>
    /// A null args means the tool is called without arguments.
    /// </summary>
    public Task<CallToolResult> CallAsync(string tool, Dictionary<string, object?>? args = null) =>
        Client.CallToolAsync(tool, args).AsTask();

    /// <summary>Текст ответа инструмента (и при ошибке).</summary>
    public async Task<string> TextAsync(string tool, Dictionary<string, object?>? args = null) =>
        string.Join("\n", (await CallAsync(tool, args)).Content.OfType<TextContentBlock>().Select(block => block.Text));

    /// <summary>
    /// The client is closed first so no call is in flight while the host stops.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await Client.DisposeAsync();
        await _host.StopAsync();
        _host.Dispose();
    }
}
