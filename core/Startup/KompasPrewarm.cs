using System.Diagnostics;
using Kompas.Mcp.Core.Diagnostics;
using Kompas.Mcp.Core.Interop;
using Kompas.Mcp.Core.Threading;
using Microsoft.Extensions.Hosting;

namespace Kompas.Mcp.Core.Startup;

/// <summary>
/// Прогрев при запуске: поднимает поток КОМПАС и подгружает interop-сборки, чтобы первый вызов не платил за это.
/// Запуск сервера он не роняет никогда; что сделал — пишет в журнал операций.
/// </summary>
public sealed class KompasPrewarm(KompasDispatcher dispatcher, OperationLog operationLog) : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken)
    {
        _ = Task.Run(async () =>
        {
            var started = Stopwatch.GetTimestamp();
            string? error = null, result = null;
            try
            {
                var loaded = await dispatcher.InvokeAsync(() => KompasInteropLoader.EnsureLoaded().Count);
                result = $"Interop-сборок загружено: {loaded} ({KompasInteropLoader.ResolveDirectory()}).";
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            operationLog.Write(() => new OperationLogEntry
            {
                Timestamp = DateTimeOffset.UtcNow,
                Tool = "prewarm",
                Session = OperationLogSession.Id,
                Duration = Stopwatch.GetElapsedTime(started),
                Ok = error is null,
                Error = error,
                Result = result,
            });
        }, CancellationToken.None);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
