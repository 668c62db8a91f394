/*
 * Builds the host, registers KOMPAS services and MCP tools over stdio, logs startup diagnostics
 * and runs until stopped.
 */
using Kompas.Mcp.Host;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var builder = Host.CreateApplicationBuilder(args);
// stdout несёт протокол MCP, поэтому весь журнал уходит в stderr.
builder.Logging.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace);
// The same operation log feeds both tool registration and startup diagnostics.
var operationLog = builder.Services.AddKompasServices();
builder.Services.AddMcpServer().WithStdioServerTransport().AddKompasTools(operationLog);
var app = builder.Build();
app.Services.LogStartupDiagnostics(operationLog);
await app.RunAsync();
