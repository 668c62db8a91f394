/*
 * Resolves a tool's target word to one embodiment and builds labels for replies; Resolve tries the
 * full marking, then the number, then the index, and its error lists the choices through
 * Available.
 */
namespace Kompas.Mcp.Core.Embodiments;

/// <summary>Поиск исполнения по слову инструмента и его подпись в ответах.</summary>
public static class EmbodimentTarget
{
    /// <summary>По обозначению, номеру или индексу: номер прежде индекса, чтобы «02» не стало индексом 2.</summary>
    public static EmbodimentInfo Resolve(IReadOnlyList<EmbodimentInfo> all, string target)
    {
        var text = (target ?? "").Trim();
        // A marking or a number counts only when exactly one embodiment has it, so two matches
        // fall through to the next step; the number step runs before index parsing.
        var found = Single(all, e => e.FullMarking.Equals(text, StringComparison.OrdinalIgnoreCase))
            ?? Single(all, e => e.Number.Equals(text, StringComparison.OrdinalIgnoreCase))
            ?? (int.TryParse(text, out var index) ? all.FirstOrDefault(e => e.Index == index) : null);
        return found ?? throw new ArgumentException($"Исполнение «{text}» не найдено или неоднозначно. {Available(all)}");
    }

    /// <summary>
    /// Taking at most two items is enough to tell one match from several.
    /// </summary>
    private static EmbodimentInfo? Single(IReadOnlyList<EmbodimentInfo> all, Func<EmbodimentInfo, bool> match) =>
        all.Where(match).Take(2).ToList() is [var one] ? one : null;

    /// <summary>
    /// Non-variant labels fall back from number to full marking to a fixed base word, and mirrored
    /// ones gain a note.
    /// </summary>
    public static string Label(EmbodimentInfo? embodiment) => embodiment switch
    {
        null => "неизвестно",
        { Kind: EmbodimentKind.Variant } e => $"вариант «{e.Number}»",
        var e => $"«{(e.Number.Length > 0 ? e.Number : e.FullMarking.Length > 0 ? e.FullMarking : "базовое")}»"
                 + (e.Kind == EmbodimentKind.Mirror ? " (зеркальное)" : ""),
    };

    /// <summary>Перечень исполнений с индексами — чем адресовать target.</summary>
    public static string Available(IReadOnlyList<EmbodimentInfo> all) => all.Count == 0
        ? "Исполнений нет."
        : "Исполнения: " + string.Join(", ", all.Select(e => $"[{e.Index}] {Label(e)}")) + ".";
}
