/*
 * Exposes a single MCP tool that switches, creates, deletes or renumbers embodiments of the active
 * model, and returns a Russian status message. Embodiment connects the session, normalizes the
 * action, and rejects a component index for anything but set. It then dispatches to one private
 * handler per action. Each handler hands the change to EmbodimentService and builds its reply from
 * the returned EmbodimentChange. Set, add and delete also pass modeler.ResetOnSta, and their
 * replies go through AutoValidation.AnnotateAsync; rename returns its text directly.
 */
using System.ComponentModel;
using System.Globalization;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Embodiments;
using Kompas.Mcp.Core.Modeling;
using Kompas.Mcp.Core.Validation;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Tools;

/// <summary>
/// Инструмент исполнений активной модели: set | add | delete | rename.
/// </summary>
[McpServerToolType]
public sealed class EmbodimentTools
{
    /// <summary>
    /// All four dependencies arrive through the constructor and are never reassigned.
    /// </summary>
    private readonly KompasSession session;
    private readonly EmbodimentService embodiments;
    private readonly PartModeler modeler;
    private readonly AutoValidation autoValidation;

    public EmbodimentTools(
        KompasSession session,
        EmbodimentService embodiments,
        PartModeler modeler,
        AutoValidation autoValidation)
    {
        this.session = session;
        this.embodiments = embodiments;
        this.modeler = modeler;
        this.autoValidation = autoValidation;
    }

    [McpServerTool(Name = "embodiment", ReadOnly = false, Destructive = true, OpenWorld = false)]
    [Description(
        "Исполнения активной модели (таблица — describe_model(sections=embodiments); остальные " +
        "инструменты видят только ТЕКУЩЕЕ). set — сделать текущим; add — создать, новое сразу " +
        "текущее; delete — удалить (не базовое), индексы остальных смещаются; rename — сменить " +
        "номер (не у варианта). Смена текущего (set/add/delete) сбрасывает хендлы sk_…/op_… — " +
        "сохраните документ до переключения. " +
        "Примеры: set target=\"L200\"; add number=\"02\"; add kind=variant number=\"С ребром\"; " +
        "set target=\"L600\" component=1, затем rebuild — help(topic=\"embodiments\").")]
    public async Task<string> Embodiment(
        [Description("set | add | delete | rename")] string action,
        [Description("set/delete/rename: индекс из таблицы или полное обозначение " +
                     "(«L500», «ПРОБА.001-01», имя варианта)")]
        string? target = null,
        [Description("add: номер («02») или имя варианта; rename: новый номер")]
        string? number = null,
        [Description("add: embodiment (умолч.) | mirror | variant (без обозначения, только имя)")]
        string? kind = null,
        [Description("add: родительское исполнение (индекс или обозначение); пусто — текущее")]
        string? parent = null,
        [Description("add: зависимое — наследует изменения родителя")]
        bool depended = true,
        [Description("add: дополнительный номер (обычно не нужен)")]
        string? additionalNumber = null,
        [Description("Только set: индекс компонента сборки (sections=components) — сменить " +
                     "исполнение экземпляра, сопряжения сохраняются; соседи встанут после rebuild")]
        int? component = null)
    {
        // The session is connected before the action is checked, so a call with an unknown action
        // or a misplaced component still connects before the exception is thrown.
        await session.ConnectAsync();

        // A null action becomes an empty string, which falls to the default arm and throws. Input
        // such as " SET " is normalized to "set".
        string operation = (action ?? "").Trim().ToLowerInvariant();
        // For example, action=add with component=1 throws here, before any service call can change
        // the document.
        if (component != null && operation != "set")
        {
            throw new ArgumentException(
                $"component применим только к action=set: «{operation}» правит сам файл детали, " +
                $"а не экземпляр в сборке. Откройте файл-источник (document_open) и выполните " +
                $"операцию там.");
        }

        // The error message for an unknown operation quotes the raw action as given, not the
        // trimmed lower-case form.
        return operation switch
        {
            "set" => await SetAsync(target, component),
            "add" => await AddAsync(kind, number, parent, depended, additionalNumber),
            "delete" => await DeleteAsync(target),
            "rename" => await RenameAsync(target, number),
            _ => throw new ArgumentException(
                $"Неизвестная операция '{action}'. Допустимо: set | add | delete | rename.")
        };
    }

    private async Task<string> SetAsync(string? target, int? component)
    {
        // The service performs the switch. The result supplies AlreadyCurrent, Previous, Current
        // and the embodiment list used below.
        EmbodimentChange result = await embodiments.SetCurrentAsync(
            target, modeler.ResetOnSta, component);

        EmbodimentInfo? current = result.Current;
        // With component=1 this yields " компонента [1]", which is inserted after the word for
        // embodiment in both replies; without a component it is empty.
        string componentText = component is int ci ? $" компонента [{ci}]" : "";
        // The no-op branch returns at once and skips annotation, only listing what is available.
        if (result.AlreadyCurrent)
        {
            return $"Исполнение {EmbodimentTarget.Label(current)}{componentText} и так текущее — " +
                   $"ничего не менялось. {EmbodimentTarget.Available(result.Embodiments)}";
        }

        EmbodimentInfo? previous = result.Previous;
        string from = previous is null ? "" : $" (было {EmbodimentTarget.Label(previous)})";
        // A document-level switch warns that old sk_/op_ handles are invalid. A component switch
        // instead warns that neighbours move only after rebuild.
        string reset = component is null
            ? "Сессия построения сброшена: хендлы sk_…/op_…, полученные до переключения, " +
              "больше не действуют."
            : "Соседние компоненты встанут по сопряжениям только после rebuild — до него габарит " +
              "и положения в describe_model относятся к прежней сборке.";
        return await autoValidation.AnnotateAsync(
            $"Текущее исполнение{componentText}: {EmbodimentTarget.Label(current)}{from}" +
            $"{Geometry(current)}. {reset}");
    }

    private async Task<string> AddAsync(
        string? kind,
        string? number,
        string? parent,
        bool depended,
        string? additionalNumber)
    {
        // The kind is parsed before the service call, so a bad kind throws without creating
        // anything.
        EmbodimentKind parsed = ParseKind(kind);
        // The null-forgiving operator only silences the compiler; a null number still reaches the
        // service unchanged.
        EmbodimentChange result = await embodiments.AddAsync(
            parsed, number!, parent, depended, additionalNumber, modeler.ResetOnSta);

        EmbodimentInfo? added = result.Added;
        // Added is null when the service could not find the new entry. The dependent/independent
        // note is shown only for plain embodiments, not for mirrors or variants.
        string what = added is null
            ? $"{KindText(parsed)} «{number}» создано, но найти его в списке не удалось."
            : $"Создано: {EmbodimentTarget.Label(added)}, индекс {added.Index}" +
              (parsed == EmbodimentKind.Embodiment
                  ? (depended ? " (зависимое)" : " (независимое)")
                  : "") + ".";
        return await autoValidation.AnnotateAsync(
            $"{what} Оно стало ТЕКУЩИМ, сессия построения сброшена. " +
            $"{EmbodimentTarget.Available(result.Embodiments)}");
    }

    private async Task<string> DeleteAsync(string? target)
    {
        // As in AddAsync, target! does not guard against null; that is left to the service.
        EmbodimentChange result = await embodiments.DeleteAsync(target!, modeler.ResetOnSta);

        // Fallback words are used when the service reports no deleted or no current embodiment.
        string deleted = result.Deleted is { } d ? EmbodimentTarget.Label(d) : "исполнение";
        string now = result.Current is { } c ? EmbodimentTarget.Label(c) : "неизвестно";
        return await autoValidation.AnnotateAsync(
            $"Удалено: {deleted}. Текущим стало {now}. Индексы остальных исполнений СМЕСТИЛИСЬ — " +
            $"адреса из прошлых ответов недействительны. {EmbodimentTarget.Available(result.Embodiments)}");
    }

    private async Task<string> RenameAsync(string? target, string? number)
    {
        // Only number is checked here; target goes to the service as is.
        if (number is null)
        {
            throw new ArgumentException("Не указан новый номер исполнения (number).");
        }

        EmbodimentChange result = await embodiments.RenameAsync(target!, number);

        EmbodimentInfo? renamed = result.Renamed;
        // Rename replies are not annotated. The fallback text is used when the service reports no
        // renamed entry.
        return renamed is null
            ? $"Номер исполнения изменён на «{number}». {EmbodimentTarget.Available(result.Embodiments)}"
            : $"Исполнение [{renamed.Index}] теперь {EmbodimentTarget.Label(renamed)} " +
              $"(полное обозначение «{renamed.FullMarking}»). {EmbodimentTarget.Available(result.Embodiments)}";
    }

    private static string Geometry(EmbodimentInfo? e)
    {
        // A null embodiment or missing box yields an empty string. Otherwise each size is printed
        // with one decimal in invariant culture, e.g. ", габарит 40.0×25.5×10.0 мм", always with a
        // dot separator.
        BoundingBox? box = e?.Box;
        return box is null
            ? ""
            : $", габарит {box.SizeX.ToString("F1", CultureInfo.InvariantCulture)}" +
              $"×{box.SizeY.ToString("F1", CultureInfo.InvariantCulture)}" +
              $"×{box.SizeZ.ToString("F1", CultureInfo.InvariantCulture)} мм";
    }

    private static EmbodimentKind ParseKind(string? kind)
    {
        // An omitted or blank kind maps to Embodiment, the same as "embodiment"; surrounding
        // spaces and case are ignored.
        return (kind ?? "").Trim().ToLowerInvariant() switch
        {
            "" or "embodiment" => EmbodimentKind.Embodiment,
            "mirror" => EmbodimentKind.Mirror,
            "variant" => EmbodimentKind.Variant,
            _ => throw new ArgumentException(
                $"Неизвестный вид '{kind}'. Допустимо: embodiment | mirror | variant.")
        };
    }

    /// <summary>
    /// Used only in AddAsync's reply when the created entry cannot be found in the list.
    /// </summary>
    private static string KindText(EmbodimentKind kind) => kind switch
    {
        EmbodimentKind.Mirror => "Зеркальное исполнение",
        EmbodimentKind.Variant => "Вариант",
        _ => "Исполнение"
    };
}
