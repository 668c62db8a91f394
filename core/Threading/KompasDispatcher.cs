using System.Collections.Concurrent;

namespace Kompas.Mcp.Core.Threading;

/// <summary>
/// Единственный поток, на котором идут все вызовы КОМПАС (STA там, где у ОС есть апартаменты): COM-объекты
/// КОМПАС живут в однопоточном апартаменте, и вызов с чужого потока либо маршалится, либо падает.
/// </summary>
public sealed class KompasDispatcher : IDisposable
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;

    public KompasDispatcher()
    {
        _thread = new Thread(() =>
        {
            foreach (var work in _queue.GetConsumingEnumerable()) work();
        }) { IsBackground = true, Name = "KOMPAS" };
        if (OperatingSystem.IsWindows()) _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
    }

    /// <summary>Выполняет работу на потоке КОМПАС и возвращает её результат.</summary>
    public Task<T> InvokeAsync<T>(Func<T> work, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        if (Thread.CurrentThread == _thread) return Task.FromResult(work());
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        _queue.Add(() =>
        {
            if (ct.IsCancellationRequested) { done.TrySetCanceled(ct); return; }
            try { done.TrySetResult(work()); }
            catch (Exception ex) { done.TrySetException(ex); }
        });
        return done.Task;
    }

    public void Dispose() => _queue.CompleteAdding();
}
