using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Kompas.Mcp.Core.Interop;
using Kompas.Mcp.Core.Threading;
using KompasAPI7;

namespace Kompas.Mcp.Core;

/// <summary>
/// Сеанс КОМПАС: одно приложение на процесс сервера, режим фиксируется первым подключением; все вызовы —
/// на потоке <see cref="KompasDispatcher"/>.
/// </summary>
public sealed class KompasSession : IDisposable
{
    /// <summary>ProgID приложения КОМПАС (API 7).</summary>
    public const string ProgId = "KOMPAS.Application.7";

    // HRESULT-ы, которыми COM отвечает, когда процесса на том конце больше нет.
    private static readonly int[] Disconnected =
        [unchecked((int)0x800706BA), unchecked((int)0x80010108), unchecked((int)0x800401FD), unchecked((int)0x800706BE)];

    private readonly KompasDispatcher _dispatcher;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private IApplication? _application;
    private KompasInstanceMode? _mode;
    private bool _lost;

    public KompasSession(KompasDispatcher dispatcher) => _dispatcher = dispatcher;

    /// <summary>Подключение есть и не потеряно.</summary>
    public bool IsConnected => LastInfo is not null && !IsConnectionLost;

    /// <summary>Процесс КОМПАС, к которому был подключён сеанс, больше не существует.</summary>
    public bool IsConnectionLost => _lost || (LastInfo is { ProcessId: not 0 } info && !ProcessAlive(info.ProcessId));

    /// <summary>Сведения последнего подключения.</summary>
    public KompasInfo? LastInfo { get; private set; }

    /// <summary>Подключается (повторный вызов безвреден); <paramref name="instance"/> — режим, если он ещё не зафиксирован.</summary>
    public async Task<KompasInfo> ConnectAsync(KompasInstanceMode? instance = null, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Сборки грузятся прежде, чем компилируется код с типами КОМПАС (лямбда ниже держит IApplication).
            KompasInteropLoader.EnsureLoaded();
            if (IsConnected && LastInfo is { } current) return current;
            var mode = _mode ?? instance ?? KompasInstanceSettings.FromEnvironment();
            LastInfo = await _dispatcher.InvokeAsync(() =>
            {
                var application = Launch(mode);
                application.GetSystemVersion(out var major, out var minor, out var release, out var build);
                var pid = OperatingSystem.IsWindows()
                    ? Process.GetProcessesByName("KOMPAS").FirstOrDefault()?.Id ?? 0
                    : 0;
                _application = application;
                return new KompasInfo($"{major}.{minor}.{release}", build, application.ApplicationName(true), ProgId, pid, mode);
            }, cancellationToken);
            _mode = mode;
            _lost = false;
            return LastInfo;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Показывает или скрывает окно КОМПАС.</summary>
    public Task SetVisibleAsync(bool visible) => RunAsync(app => app.Visible = visible);

    /// <summary>Выполняет работу с приложением на потоке КОМПАС; подключается, если нужно.</summary>
    public async Task<T> RunAsync<T>(Func<IApplication, T> work, CancellationToken ct = default)
    {
        if (!IsConnected) await ConnectAsync(cancellationToken: ct);
        var application = _application!;
        try
        {
            return await _dispatcher.InvokeAsync(() => work(application), ct);
        }
        catch (COMException ex) when (Disconnected.Contains(ex.HResult))
        {
            _lost = true;
            throw new InvalidOperationException(
                "Подключение к КОМПАС потеряно: процесс завершился. Вызовите kompas_connect — он поднимет новый экземпляр.", ex);
        }
    }

    /// <summary>Выполняет работу с приложением на потоке КОМПАС; подключается, если нужно.</summary>
    public Task RunAsync(Action<IApplication> work, CancellationToken ct = default) =>
        RunAsync(app => { work(app); return true; }, ct);

    /// <summary>
    /// Закрывает свой (private) экземпляр вместе с сервером. Режим есть лишь после подключения: без него типов КОМПАС
    /// не касаемся — их сборки могли так и не загрузиться.
    /// </summary>
    public void Dispose()
    {
        if (_mode == KompasInstanceMode.Private && !_lost)
            _dispatcher.InvokeAsync(() => { _application?.Quit(); return true; }).Wait(TimeSpan.FromSeconds(10));
    }

    private static IApplication Launch(KompasInstanceMode mode)
    {
        var running = mode == KompasInstanceMode.Private ? null : Running();
        if (running is not null) return running;
        if (mode == KompasInstanceMode.Attach)
            throw new InvalidOperationException(
                "Запущенного КОМПАС нет: режим attach только присоединяется. Запустите КОМПАС или подключитесь в режиме shared.");

        var application = (IApplication)(Activator.CreateInstance(ApplicationType())
            ?? throw new InvalidOperationException($"КОМПАС не создался по ProgID {ProgId}."));
        application.Visible = mode != KompasInstanceMode.Private;
        return application;
    }

    /// <summary>Класс приложения: COM-регистрация на Windows, иначе класс с этим ProgID в interop-сборках.</summary>
    private static Type ApplicationType() =>
        (OperatingSystem.IsWindows() ? Type.GetTypeFromProgID(ProgId) : null)
        ?? KompasInteropLoader.EnsureLoaded()
            .SelectMany(assembly => assembly.GetTypes())
            .FirstOrDefault(type => type.GetCustomAttribute<ProgIdAttribute>()?.Value == ProgId)
        ?? throw new InvalidOperationException($"КОМПАС не зарегистрирован: нет класса с ProgID {ProgId}.");

    /// <summary>Запущенный КОМПАС из таблицы запущенных объектов COM; вне Windows её нет.</summary>
    private static IApplication? Running()
    {
        if (!OperatingSystem.IsWindows() || CLSIDFromProgID(ProgId, out var clsid) != 0) return null;
        return GetActiveObject(ref clsid, IntPtr.Zero, out var active) == 0 ? active as IApplication : null;
    }

    private static bool ProcessAlive(int pid)
    {
        try { return !Process.GetProcessById(pid).HasExited; }
        catch (ArgumentException) { return false; }
    }

    [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
    private static extern int CLSIDFromProgID(string progId, out Guid clsid);

    [DllImport("oleaut32.dll")]
    private static extern int GetActiveObject(ref Guid clsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object active);
}
