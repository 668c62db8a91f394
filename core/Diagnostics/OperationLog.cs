using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Kompas.Mcp.Core.Diagnostics;

/// <summary>
/// Журнал операций в файл JSONL: по строке на вызов. Выключен, пока его не включат (<c>set_operation_log</c>) или
/// пока <see cref="PathVariable"/> не задана при запуске. Ошибка записи не роняет вызов — она запоминается.
/// </summary>
public sealed class OperationLog
{
    /// <summary>Настройка: файл или каталог журнала по умолчанию; заданная, включает журнал с запуска.</summary>
    public const string PathVariable = "KOMPAS_MCP_OPLOG_PATH";

    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    private readonly object _gate = new();
    private string? _lastPath;

    public OperationLog()
    {
        if (!string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(PathVariable)))
        {
            try { Enable(null); }
            catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException)
            {
                LastError = ex.Message;
            }
        }
    }

    public bool Enabled { get; private set; }

    /// <summary>Файл, в который пишет (или писал) журнал.</summary>
    public string? Path => _lastPath;

    /// <summary>Сколько записей сделано за сессию.</summary>
    public int WrittenCount { get; private set; }

    /// <summary>Последняя ошибка записи или включения.</summary>
    public string? LastError { get; private set; }

    /// <summary>
    /// Включает журнал. Путь — файл .jsonl или каталог (файл выбирается в нём); пусто — прежний путь, иначе
    /// <see cref="PathVariable"/>. Возвращает файл журнала.
    /// </summary>
    public string Enable(string? path)
    {
        var file = ResolveFile(path, _lastPath, Environment.GetEnvironmentVariable(PathVariable), DateTime.Now);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file)!);
        lock (_gate)
        {
            _lastPath = file;
            Enabled = true;
            LastError = null;
        }
        return file;
    }

    /// <summary>Выключает журнал; путь запоминается для следующего включения.</summary>
    public void Disable()
    {
        lock (_gate) Enabled = false;
    }

    /// <summary>Пишет запись, если журнал включён; запись строится лишь тогда.</summary>
    public void Write(Func<OperationLogEntry> entry)
    {
        if (!Enabled) return;
        lock (_gate)
        {
            if (!Enabled || _lastPath is null) return;
            try
            {
                File.AppendAllText(_lastPath, JsonSerializer.Serialize(entry(), Json) + "\n");
                WrittenCount++;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                LastError = ex.Message;
            }
        }
    }

    /// <summary>Состояние журнала одной фразой.</summary>
    public string Describe()
    {
        var state = Enabled
            ? $"Журнал операций включён: {_lastPath} (записей за сессию: {WrittenCount})."
            : "Журнал операций выключен.";
        return LastError is null ? state : $"{state} Последняя ошибка журнала: {LastError}";
    }

    /// <summary>
    /// Файл журнала по запросу: .jsonl — сам файл; каталог (существующий, либо путь без расширения) — новый файл в нём;
    /// пусто — прежний путь, иначе настройка. Иное расширение отбивается.
    /// </summary>
    public static string ResolveFile(string? path, string? last, string? configured, DateTime now)
    {
        var chosen = !string.IsNullOrWhiteSpace(path) ? path.Trim()
            : last ?? (string.IsNullOrWhiteSpace(configured)
                ? throw new ArgumentException($"Укажите path: прежнего пути нет, {PathVariable} не задана.")
                : configured.Trim());
        var full = System.IO.Path.GetFullPath(chosen);
        if (string.Equals(System.IO.Path.GetExtension(full), ".jsonl", StringComparison.OrdinalIgnoreCase)) return full;
        if (Directory.Exists(full) || System.IO.Path.GetExtension(full).Length == 0)
            return System.IO.Path.Combine(full, $"kompas-mcp-{now:yyyyMMdd-HHmmss}.jsonl");
        throw new ArgumentException($"Журнал пишется в файл .jsonl или в каталог, а не в «{chosen}».");
    }
}
