using System.Runtime.InteropServices;

namespace Kompas.Mcp.Core.Startup;

/// <summary>Текст ошибки инструмента для клиента и технические подробности, которые идут лишь в журнал.</summary>
public static class ToolErrorText
{
    /// <summary>
    /// Сообщение исключения. Неверный вход (<see cref="ArgumentException"/>) говорит сам за себя; прочему сбою
    /// впереди имя инструмента — видно, где он случился.
    /// </summary>
    public static string Describe(string? tool, Exception exception)
    {
        var message = exception.Message;
        if (exception is ArgumentException input)
        {
            // .NET дописывает к сообщению « (Parameter 'x')» на языке среды — клиенту это шум.
            var suffix = new ArgumentException("", input.ParamName).Message;
            return suffix.Length > 0 && message.EndsWith(suffix, StringComparison.Ordinal) ? message[..^suffix.Length] : message;
        }
        return tool is null ? message : $"{tool}: {message}";
    }

    /// <summary>
    /// Тип исключения и цепочка вложенных с их сообщениями — для строки журнала; <c>null</c> — у неверного
    /// входа без вложенных скрывать нечего.
    /// </summary>
    public static string? HiddenDetail(Exception exception)
    {
        if (exception is ArgumentException { InnerException: null }) return null;
        var detail = Name(exception);
        for (var inner = exception.InnerException; inner is not null; inner = inner.InnerException)
            detail += $" → {Name(inner)}: {inner.Message}";
        return detail;
    }

    // У COM-ошибок КОМПАС суть — в HRESULT.
    private static string Name(Exception exception) =>
        exception is ExternalException ? $"{exception.GetType().FullName} 0x{exception.HResult:X8}" : exception.GetType().FullName!;

    /// <summary>Ответ на вызов инструмента из выключенного модуля: что выключено и какой настройкой включить.</summary>
    public static string DescribeDisabledModule(string tool, string? module, string? variable) =>
        module is null ? $"Инструмент {tool} отключён."
        : $"Инструмент {tool} отключён вместе с модулем {module}"
          + (variable is null ? "." : $" ({variable}=disabled). Включить: {variable}=enabled и перезапуск сервера.");
}
