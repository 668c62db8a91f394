/*
 * Exposes the MCP tools for connecting to KOMPAS, reporting the connection state, and switching
 * the operation log and auto-validation on or off. Connect parses the requested instance mode,
 * applies the auto-validation flag, connects through the injected session, then applies the window
 * visibility once connected. Status checks that the interop layer can be reached at all, and only
 * then reads the session's lost and connected state. The session, validation switch and operation
 * log are injected, so a flag changed here is seen by every other holder of the same instances.
 */
using System.ComponentModel;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Diagnostics;
using Kompas.Mcp.Core.Interop;
using Kompas.Mcp.Core.Validation;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>
/// Служебные инструменты MCP-сервера КОМПАС: подключение, управление журналом.
/// </summary>
[McpServerToolType]
public sealed class SystemTools
{
    /// <summary>
    /// Held only so Connect and Status can read and change them; this class creates none of them.
    /// </summary>
    private readonly KompasSession _session;
    private readonly AutoValidation _autoValidation;
    private readonly OperationLog _operationLog;

    public SystemTools(KompasSession session, AutoValidation autoValidation, OperationLog operationLog)
    {
        _session = session;
        _autoValidation = autoValidation;
        _operationLog = operationLog;
    }

    [McpServerTool(Name = "kompas_connect", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description(
        "Подключиться к КОМПАС-3D; возвращает версию, редакцию и PID. Режим фиксируется при первом " +
        "подключении. Файл, открытый в другом экземпляре, придёт только для чтения. Повторный вызов " +
        "безопасен — им же переключают окно (visible) и авто-валидацию.")]
    public async Task<string> Connect(
        [Description("shared — окно пользователя (запустит, если нет) | private — свой скрытый экземпляр, закрывается с сервером | attach — только присоединиться. Пусто — режим запуска сервера (KOMPAS_MCP_INSTANCE)")]
        string? instance = null,
        [Description("Показать (true) или скрыть (false) окно КОМПАС; пусто — не трогать")]
        bool? visible = null,
        [Description("Авто-валидация (по умолчанию включена): к ответу каждой изменяющей операции дописываются проверка построения, число тел и объём. Выключать только на тяжёлой модели — help(topic=\"build-verification\"); пусто — не трогать")]
        bool? autoValidate = null)
    {
        // The instance string is parsed first; a null or empty value leaves the choice to the
        // server's startup mode, as the parameter description says.
        var mode = KompasInstanceSettings.ParseOptional(instance);
        // Auto-validation is switched before connecting, and only when autoValidate was passed;
        // the leading space lets the message be appended straight onto the summary.
        var validation = autoValidate is { } validate ? " " + SetAutoValidate(validate) : "";
        var info = await _session.ConnectAsync(instance: mode);
        // A ProcessId of zero counts as unknown and is left out, so 4120 gives ", PID 4120" while
        // 0 gives nothing.
        var pid = info.ProcessId != 0 ? $", PID {info.ProcessId}" : string.Empty;
        var privateNote = info.Mode == KompasInstanceMode.Private
            ? " Экземпляр приватный: запущен скрытым, документы видны только этой сессии — пока окно не показано (kompas_connect(visible=true) открывает его и для файлов с рабочего стола)."
            : string.Empty;
        var summary =
            $"Подключено к КОМПАС {info.Version} (build {info.BuildNumber}, {info.Edition}), " +
            $"ProgID {info.ProgId}{pid}. Режим: {KompasInstanceSettings.Describe(info.Mode)}.";
        // Visibility is changed only after ConnectAsync, because it acts on the connected session.
        // When visible is passed, its message replaces the private-instance note, so a private
        // connect with visible=true returns only the visibility text.
        summary = visible is { } wanted
            ? summary + " " + await SetVisible(wanted)
            : summary + privateNote;
        // Any auto-validation message always comes last, after both the summary and the visibility
        // text.
        return summary + validation;
    }

    [McpServerTool(Name = "kompas_status", ReadOnly = true, OpenWorld = false)]
    [Description("Текущее состояние подключения к КОМПАС.")]
    public string Status()
    {
        // ResolveDirectory is called only as a check. If the interop files cannot be located,
        // Status returns the exception message straight away without reading the session.
        try
        {
            KompasInteropLoader.ResolveDirectory();
        }
        catch (KompasInteropException ex)
        {
            return "Сервер не может обратиться к КОМПАС. " + ex.Message;
        }

        var validationNote = _autoValidation.Enabled
            ? "Авто-валидация включена: операции сами дописывают итог проверки построения и сводку (тела, объём)."
            : "Авто-валидация выключена: проверяйте построение вызовом " +
              "describe_model(sections=errors,bodies,mass) — ошибки дерева, число тел и объём.";
        // A lost connection is checked before IsConnected, so it takes priority. The PID is named
        // only when LastInfo holds a non-zero ProcessId.
        var state = _session.IsConnectionLost
            ? "Подключение ПОТЕРЯНО: процесс КОМПАС" +
              $"{(_session.LastInfo is { ProcessId: not 0 } lost ? $" (PID {lost.ProcessId})" : string.Empty)}" +
              " больше не существует — он завершился сам либо был снят. Всё, что не сохранено на диск, " +
              "потеряно вместе с ним. Вызовите kompas_connect: он поднимет новый экземпляр."
            : _session.IsConnected && _session.LastInfo is { } info
                ? $"Подключено: КОМПАС {info.Version} ({info.Edition}), " +
                  $"режим {KompasInstanceSettings.Describe(info.Mode)}" +
                  (info.ProcessId != 0 ? $", PID {info.ProcessId}" : string.Empty) + "."
                : "Не подключено. Вызовите kompas_connect.";
        // The state, the auto-validation note and the log's own description are joined by single
        // spaces.
        return $"{state} {validationNote} {_operationLog.Describe()}";
    }

    [McpServerTool(Name = "set_operation_log", ReadOnly = false, Destructive = false, Idempotent = true, OpenWorld = false)]
    [Description(
        "Журнал операций: каждый вызов инструмента строкой JSONL (аргументы, длительность, исход, начало ответа). " +
        "Только по просьбе пользователя.")]
    public string SetOperationLog(
        [Description("Включить/выключить")] bool enabled,
        [Description("Файл .jsonl или каталог; пусто — прошлый путь либо KOMPAS_MCP_OPLOG_PATH")] string? path = null)
    {
        // Disabling ignores path and returns the log's description instead of a file name.
        if (!enabled)
        {
            _operationLog.Disable();
            return _operationLog.Describe();
        }

        // Enable returns the file actually used; per the parameter description, a null path falls
        // back to the previous path or KOMPAS_MCP_OPLOG_PATH.
        var file = _operationLog.Enable(path);
        return
            $"Журнал операций включён: {file}. Пишется по строке JSON на вызов инструмента, " +
            $"поле session = {OperationLogSession.Id} (записей за сессию: {_operationLog.WrittenCount}).";
    }

    /// <summary>
    /// Changes the shared validation flag and returns a confirmation; its disabled text matches the
    /// one Status gives.
    /// </summary>
    private string SetAutoValidate(bool enabled)
    {
        _autoValidation.Enabled = enabled;
        return enabled
            ? "Авто-валидация включена: итог проверки построения дописывается к ответу каждой операции."
            : "Авто-валидация выключена: проверяйте построение вызовом " +
              "describe_model(sections=errors,bodies,mass) — ошибки дерева, число тел и объём.";
    }

    /// <summary>
    /// Waits for the session to apply visibility before confirming; only the shown state carries
    /// the warning about desktop documents becoming active.
    /// </summary>
    private async Task<string> SetVisible(bool visible)
    {
        await _session.SetVisibleAsync(visible);
        return visible
            ? "Окно КОМПАС показано. ⚠ Видимое окно открыто и для файлов с рабочего стола: открытый человеком документ может стать активным. Перед построением сверяйтесь с document_list; вернуть свой — document_open(index)."
            : "Окно КОМПАС скрыто.";
    }
}
